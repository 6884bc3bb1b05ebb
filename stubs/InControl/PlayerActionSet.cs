// Stand-in for InControl (action sets): a group of player actions updated together each frame, with the
// input kind last used, listen options, and Save()/Load() of the bindings as plain text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using UnityEngine;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        /// <summary>Project-added: raised when the kind of input last used (over all sets) changes.</summary>
        public static event Action<BindingSourceType> LastInputTypeChanged;

        static readonly List<PlayerActionSet> liveSets = new List<PlayerActionSet>();
        static BindingSourceType lastInputTypeOverall = BindingSourceType.None;

        const string SaveHeader = "InControl bindings 1";

        readonly List<PlayerAction> actions = new List<PlayerAction>();
        readonly List<PlayerOneAxisAction> oneAxisActions = new List<PlayerOneAxisAction>();
        readonly List<PlayerTwoAxisAction> twoAxisActions = new List<PlayerTwoAxisAction>();

        public ReadOnlyCollection<PlayerAction> Actions { get; }

        /// <summary>The controller this set reads; null means InputManager.ActiveDevice.</summary>
        public InputDevice Device { get; set; }

        public object UserData { get; set; }

        public BindingListenOptions ListenOptions { get; set; } = new BindingListenOptions();

        /// <summary>When true, the set's actions read as released while one of them listens for a binding.</summary>
        public bool PreventInputWhileListeningForBinding { get; set; } = true;

        /// <summary>Kind of the binding that last gave any action of this set input.</summary>
        public BindingSourceType LastInputType { get; private set; }

        internal bool IsLive { get; private set; } = true;

        protected PlayerActionSet()
        {
            Actions = actions.AsReadOnly();
            liveSets.Add(this);
            InputManager.EnsureUpdater();
        }

        internal void AddAction(PlayerAction action) => actions.Add(action);

        protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);

        protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction)
        {
            var action = new PlayerOneAxisAction(negativeAction, positiveAction);
            oneAxisActions.Add(action);
            return action;
        }

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction,
            PlayerAction negativeYAction, PlayerAction positiveYAction)
        {
            var action = new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
            twoAxisActions.Add(action);
            return action;
        }

        public PlayerAction GetPlayerActionByName(string name) => actions.FirstOrDefault(a => a.Name == name);

        /// <summary>Puts every action back to its default bindings.</summary>
        public void Reset()
        {
            foreach (var action in actions)
                action.ResetBindings();
        }

        /// <summary>Stops updating this set; its actions read as released from now on.</summary>
        public void Destroy()
        {
            foreach (var action in actions)
            {
                if (action.IsListeningForBinding)
                    action.StopListeningForBinding();
                action.ClearState();
            }
            foreach (var action in oneAxisActions)
                action.ClearState();
            foreach (var action in twoAxisActions)
                action.ClearState();
            IsLive = false;
            liveSets.Remove(this);
        }

        /// <summary>The bindings of every action as text: a header line, then per action a line
        /// "A&lt;tab&gt;name" followed by one line per binding ("K&lt;tab&gt;keys", "M&lt;tab&gt;mouse", "D&lt;tab&gt;control").</summary>
        public string Save()
        {
            var text = new StringBuilder();
            text.Append(SaveHeader).Append('\n');
            foreach (var action in actions)
            {
                text.Append("A\t").Append(action.Name).Append('\n');
                foreach (var binding in action.Bindings)
                {
                    if (binding is KeyBindingSource key)
                        text.Append("K\t").Append(string.Join(" ", key.Control.Keys)).Append('\n');
                    else if (binding is MouseBindingSource mouse)
                        text.Append("M\t").Append(mouse.Control).Append('\n');
                    else if (binding is DeviceBindingSource device)
                        text.Append("D\t").Append(device.Control).Append('\n');
                }
            }
            return text.ToString();
        }

        /// <summary>Reads text written by Save: each action named there (and present in this set) gets exactly
        /// the bindings listed for it; other actions are left alone. Text without the header is ignored.</summary>
        public void Load(string data)
        {
            if (string.IsNullOrEmpty(data))
                return;
            var lines = data.Replace("\r", "").Split('\n');
            if (lines[0] != SaveHeader)
            {
                Debug.LogWarning("InControl: bindings data not recognised; nothing loaded.");
                return;
            }

            PlayerAction current = null;
            var loaded = new List<BindingSource>();
            foreach (var line in lines.Skip(1))
            {
                int tab = line.IndexOf('\t');
                if (tab < 0)
                    continue;
                string kind = line.Substring(0, tab), value = line.Substring(tab + 1);
                if (kind == "A")
                {
                    current?.SetBindings(loaded);
                    current = GetPlayerActionByName(value);
                    loaded.Clear();
                }
                else if (ParseBinding(kind, value) is BindingSource binding)
                {
                    loaded.Add(binding);
                }
            }
            current?.SetBindings(loaded);
        }

        static BindingSource ParseBinding(string kind, string value)
        {
            switch (kind)
            {
                case "K":
                    var keys = new List<Key>();
                    foreach (var name in value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!Enum.TryParse(name, out Key key))
                            return null;
                        keys.Add(key);
                    }
                    return new KeyBindingSource(keys.ToArray());
                case "M":
                    return Enum.TryParse(value, out Mouse mouse) ? new MouseBindingSource(mouse) : null;
                case "D":
                    return Enum.TryParse(value, out InputControlType control) ? new DeviceBindingSource(control) : null;
                default:
                    return null;
            }
        }

        /// <summary>One frame of input for every live set (called by InputManager once per frame).</summary>
        internal static void UpdateAll()
        {
            PlayerAction.UpdateListening();
            foreach (var set in liveSets.ToArray())
                set.UpdateActions();
        }

        void UpdateActions()
        {
            var device = Device ?? InputManager.ActiveDevice;
            bool block = PreventInputWhileListeningForBinding && actions.Any(a => a.IsListeningForBinding);

            var typeThisFrame = BindingSourceType.None;
            foreach (var action in actions)
            {
                var type = action.UpdateValue(device, block);
                if (type != BindingSourceType.None)
                    typeThisFrame = type;
            }
            foreach (var action in oneAxisActions)
                action.UpdateValue();
            foreach (var action in twoAxisActions)
                action.UpdateValue();

            if (typeThisFrame == BindingSourceType.None || typeThisFrame == LastInputType)
                return;
            LastInputType = typeThisFrame;
            if (typeThisFrame != lastInputTypeOverall)
            {
                lastInputTypeOverall = typeThisFrame;
                LastInputTypeChanged?.Invoke(typeThisFrame);
            }
        }
    }

    /// <summary>Bridges player actions to the UI input module. No UI input module runs here, so it only keeps
    /// the call the game makes after rebuilding its action sets.</summary>
    public class InputModuleActionAdapter : MonoBehaviour
    {
        /// <summary>The action set a UI input module would read (navigation, submit, cancel).</summary>
        public class InputModuleActions : PlayerActionSet
        {
            public static InputModuleActions CreateActions() => new InputModuleActions();
        }

        /// <summary>Would hand the rebuilt actions to the UI input module; there is none in this build.</summary>
        public void UpdateInputModule()
        {
        }
    }
}
