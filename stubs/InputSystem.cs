// Stand-in for Unity's Input System package: actions and their callbacks, devices, and
// PlayerInput. A host presses, releases and sets values on actions and adds or removes gamepads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Actions go from rest through started and performed to canceled as a host sets their values.
    /// Each PlayerInput, once enabled, takes the lowest player index that no other PlayerInput
    /// holds and relays every phase of its own copies of the actions. Devices sit in one static
    /// list, and each addition or removal is announced through onDeviceChange.
    /// </summary>
    internal enum InputActionPhase
    {
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly object value;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                this.action = action;
                this.phase = phase;
                this.value = value;
            }

            public InputAction action { get; }
            internal InputActionPhase phase { get; }
            public bool started { get { return phase == InputActionPhase.Started; } }
            public bool performed { get { return phase == InputActionPhase.Performed; } }
            public bool canceled { get { return phase == InputActionPhase.Canceled; } }

            public T ReadValue<T>() where T : struct
            {
                // A value of another type gives default(T) here, unlike Unity, whose ReadValue
                // throws InvalidOperationException when the value cannot be read as T.
                return value is T v ? v : default(T);
            }
        }

        private bool inProgress;

        public InputAction(string name)
        {
            this.name = name;
        }

        public string name { get; }
        internal bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;
        internal event Action<CallbackContext> anyPhase;

        public void Enable() { enabled = true; }
        /// <summary>
        /// This only clears the flag, so an action still in progress stays in progress and fires no
        /// canceled, unlike Unity, whose Disable cancels an action in progress.
        /// </summary>
        public void Disable() { enabled = false; }

        /// <summary>Host only: a button press (started, then performed); it stays held until Release.</summary>
        public void Press()
        {
            SetValue(1f);
        }

        /// <summary>Host only: the button is let go (canceled).</summary>
        public void Release()
        {
            SetValue(0f);
        }

        /// <summary>Host only: a new value; started then performed from rest, performed while in progress, canceled at rest.</summary>
        public void SetValue<T>(T value) where T : struct
        {
            if (!enabled)
            {
                return;
            }
            if (value.Equals(default(T)))
            {
                if (inProgress)
                {
                    inProgress = false;
                    Fire(canceled, InputActionPhase.Canceled, value);
                }
                return;
            }
            if (!inProgress)
            {
                inProgress = true;
                Fire(started, InputActionPhase.Started, value);
            }
            Fire(performed, InputActionPhase.Performed, value);
        }

        private void Fire(Action<CallbackContext> handlers, InputActionPhase phase, object value)
        {
            CallbackContext context = new CallbackContext(this, phase, value);
            foreach (Action<CallbackContext> handler in new[] { handlers, anyPhase }.Where(h => h != null).SelectMany(h => h.GetInvocationList()).Cast<Action<CallbackContext>>())
            {
                try
                {
                    handler(context);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }

    /// <summary>A player's set of actions, found by name.</summary>
    public class InputActionAsset : Object, IEnumerable<InputAction>
    {
        private readonly List<InputAction> actions;

        /// <summary>Host only: an asset with one action of each name.</summary>
        public InputActionAsset(params string[] actionNames)
        {
            actions = actionNames.Select(n => new InputAction(n)).ToList();
        }

        public InputAction this[string actionName]
        {
            get { return actions.First(a => a.name == actionName); }
        }

        public IEnumerator<InputAction> GetEnumerator() { return actions.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return actions.GetEnumerator(); }
    }

    public class InputActionReference : Object
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            return new InputActionReference { action = action };
        }
    }

    public class InputDevice
    {
    }

    public class Gamepad : InputDevice
    {
        public static IReadOnlyList<Gamepad> all
        {
            get { return InputSystem.devices.OfType<Gamepad>().ToList(); }
        }

        /// <summary>Host only: the motor speeds last set.</summary>
        public float lowFrequencyMotorSpeed { get; private set; }
        public float highFrequencyMotorSpeed { get; private set; }

        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowFrequencyMotorSpeed = lowFrequency;
            highFrequencyMotorSpeed = highFrequency;
        }
    }

    public enum InputDeviceChange
    {
        Added,
        Removed
    }

    public class InputSettings
    {
        public int maxEventBytesPerUpdate { get; set; } = 5 * 1024 * 1024;
    }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> devices = new List<InputDevice>();

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static InputSettings settings { get; private set; } = new InputSettings();

        public static T AddDevice<T>() where T : InputDevice, new()
        {
            T device = new T();
            devices.Add(device);
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            devices.Remove(device);
            onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }

        internal static void Reset()
        {
            devices.Clear();
            onDeviceChange = null;
            settings = new InputSettings();
        }
    }

    /// <summary>One player's input: its own copy of the actions, its index and its paired devices.</summary>
    public class PlayerInput : MonoBehaviour
    {
        private readonly List<InputDevice> pairedDevices = new List<InputDevice>();

        public InputActionAsset actions;

        public int playerIndex { get; private set; } = -1;

        public IReadOnlyList<InputDevice> devices
        {
            get { return pairedDevices; }
        }

        public event Action<InputAction.CallbackContext> onActionTriggered;

        /// <summary>Copies the prefab, gives the next player index and pairs the device, as a join does.</summary>
        public static PlayerInput Instantiate(GameObject prefab, InputDevice pairWithDevice = null)
        {
            PlayerInput player = Engine.Copy(prefab, null, null, null).GetComponent<PlayerInput>();
            if (pairWithDevice != null)
            {
                player.pairedDevices.Add(pairWithDevice);
            }
            return player;
        }

        internal override void OnCopied()
        {
            if (actions != null)
            {
                actions = new InputActionAsset(actions.Select(a => a.name).ToArray());
            }
        }

        private void OnEnable()
        {
            if (playerIndex < 0)
            {
                List<int> taken = Engine.FindAll<PlayerInput>().Where(p => p != this).Select(p => p.playerIndex).ToList();
                playerIndex = Enumerable.Range(0, taken.Count + 1).First(i => !taken.Contains(i));
            }
            if (actions == null)
            {
                return;
            }
            foreach (InputAction action in actions)
            {
                action.anyPhase += Relay;
                action.Enable();
            }
        }

        private void OnDisable()
        {
            if (actions == null)
            {
                return;
            }
            foreach (InputAction action in actions)
            {
                action.anyPhase -= Relay;
                action.Disable();
            }
        }

        private void Relay(InputAction.CallbackContext context)
        {
            // Every phase of every action is relayed here, unlike Unity, which raises
            // onActionTriggered only when the notification behaviour is set to invoke C# events.
            onActionTriggered?.Invoke(context);
        }
    }
}
