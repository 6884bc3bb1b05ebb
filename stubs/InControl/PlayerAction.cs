// Stand-in for InControl (player actions): a named action with default and user bindings whose value each
// frame is the strongest of its bindings; listening for a new binding; one- and two-axis actions built
// from two or four actions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace InControl
{
    public class PlayerAction : OneAxisInputControl
    {
        /// <summary>Project-added: raised when listening with UnsetDuplicateBindingsOnSet takes a binding away
        /// from another action (that action and the binding it lost).</summary>
        public static event Action<PlayerAction, BindingSource> OnUnsetDuplicateBinding;

        /// <summary>The action currently listening for a binding (one at a time).</summary>
        static PlayerAction listeningAction;

        readonly List<BindingSource> defaultBindings = new List<BindingSource>();
        readonly List<BindingSource> bindings = new List<BindingSource>();

        // Listening state: the binding to replace, the inputs held at the previous sample, and the inputs
        // pressed since listening began (taken when released).
        BindingSource replacingBinding;
        List<BindingSource> heldLastSample;
        readonly List<BindingSource> pressedSinceListen = new List<BindingSource>();

        public string Name { get; }
        internal PlayerActionSet Owner { get; }
        public object UserData { get; set; }
        public int DisplayIndex { get; set; }

        /// <summary>Project-added: how many keyboard/mouse and controller bindings the rebind screen requires.</summary>
        public int MinBindingKeyboard { get; set; }
        public int MinBindingsDevice { get; set; }

        /// <summary>Project-added: whether the rebind screen offers "clear binding" for this action.</summary>
        public bool AllowClear { get; set; } = true;

        /// <summary>This action's own listen options; when null the owner set's options apply.</summary>
        public BindingListenOptions ListenOptions { get; set; }

        /// <summary>Kind of the binding that last gave this action input.</summary>
        public BindingSourceType LastInputType { get; private set; }

        public event Action<BindingSourceType> OnLastInputTypeChanged;

        /// <summary>Raised after the action's bindings change (added, removed, replaced, reset or loaded).</summary>
        public event Action OnBindingsChanged;

        public ReadOnlyCollection<BindingSource> Bindings { get; }

        internal PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
            Bindings = bindings.AsReadOnly();
            owner.AddAction(this);
        }

        // --- bindings ---------------------------------------------------------------------------

        public void AddDefaultBinding(params Key[] keys) => AddDefaultBinding(new KeyBindingSource(keys));

        public void AddDefaultBinding(Mouse control) => AddDefaultBinding(new MouseBindingSource(control));

        public void AddDefaultBinding(InputControlType control) => AddDefaultBinding(new DeviceBindingSource(control));

        /// <summary>Adds to the defaults (restored by ResetBindings) and to the current bindings.</summary>
        public void AddDefaultBinding(BindingSource binding)
        {
            if (binding == null || defaultBindings.Contains(binding))
                return;
            defaultBindings.Add(binding);
            AddBinding(binding);
        }

        /// <summary>False when the action already has an equal binding.</summary>
        public bool AddBinding(BindingSource binding)
        {
            if (binding == null || bindings.Contains(binding))
                return false;
            bindings.Add(binding);
            OnBindingsChanged?.Invoke();
            return true;
        }

        public void RemoveBinding(BindingSource binding)
        {
            if (binding != null && bindings.Remove(binding))
                OnBindingsChanged?.Invoke();
        }

        /// <summary>Puts replaceWithBinding where findBinding was. False if findBinding is not bound, or the
        /// replacement is already bound elsewhere on this action.</summary>
        public bool ReplaceBinding(BindingSource findBinding, BindingSource replaceWithBinding)
        {
            int index = bindings.IndexOf(findBinding);
            if (index < 0 || replaceWithBinding == null)
                return false;
            int existing = bindings.IndexOf(replaceWithBinding);
            if (existing >= 0 && existing != index)
                return false;
            bindings[index] = replaceWithBinding;
            OnBindingsChanged?.Invoke();
            return true;
        }

        public bool HasBinding(BindingSource binding) => binding != null && bindings.Contains(binding);

        /// <summary>The action's binding equal to the given one, or null.</summary>
        public BindingSource FindBinding(BindingSource binding)
        {
            int index = binding == null ? -1 : bindings.IndexOf(binding);
            return index < 0 ? null : bindings[index];
        }

        public void ResetBindings()
        {
            bindings.Clear();
            bindings.AddRange(defaultBindings);
            OnBindingsChanged?.Invoke();
        }

        internal void SetBindings(IEnumerable<BindingSource> loaded)
        {
            bindings.Clear();
            foreach (var binding in loaded)
                if (!bindings.Contains(binding))
                    bindings.Add(binding);
            OnBindingsChanged?.Invoke();
        }

        // --- per-frame update ---------------------------------------------------------------------

        /// <summary>Takes the strongest binding's value; that binding's kind becomes LastInputType.
        /// Returns the kind when this action had input this frame, else None.</summary>
        internal BindingSourceType UpdateValue(InputDevice device, bool blockInput)
        {
            float best = 0f;
            var bestType = BindingSourceType.None;
            if (!blockInput)
            {
                foreach (var binding in bindings)
                {
                    float value = binding.GetValue(device);
                    if (Math.Abs(value) > Math.Abs(best))
                    {
                        best = value;
                        bestType = binding.BindingSourceType;
                    }
                }
            }
            Commit(best);
            if (bestType != BindingSourceType.None && bestType != LastInputType)
            {
                LastInputType = bestType;
                OnLastInputTypeChanged?.Invoke(bestType);
            }
            return bestType;
        }

        // --- listening for a binding ------------------------------------------------------------

        public bool IsListeningForBinding => listeningAction == this;

        /// <summary>The next input pressed and released becomes a new binding (subject to the listen options).</summary>
        public void ListenForBinding() => StartListening(null);

        /// <summary>Like ListenForBinding, but the input found replaces the given binding.</summary>
        public void ListenForBindingReplacing(BindingSource binding) => StartListening(binding);

        void StartListening(BindingSource replace)
        {
            if (listeningAction != null && listeningAction != this)
                listeningAction.StopListeningForBinding();
            listeningAction = this;
            replacingBinding = replace;
            heldLastSample = null;
            pressedSinceListen.Clear();
        }

        public void StopListeningForBinding()
        {
            if (!IsListeningForBinding)
                return;
            EndListening();
            EffectiveListenOptions.OnBindingEnded?.Invoke(this);
        }

        void EndListening()
        {
            listeningAction = null;
            replacingBinding = null;
            heldLastSample = null;
            pressedSinceListen.Clear();
        }

        BindingListenOptions EffectiveListenOptions => ListenOptions ?? Owner.ListenOptions ?? new BindingListenOptions();

        /// <summary>Called each frame by the set: an input counts once it was pressed after listening began
        /// and is then released (inputs already held when listening began are ignored).</summary>
        internal static void UpdateListening()
        {
            var action = listeningAction;
            if (action == null || !action.Owner.IsLive)
                return;

            var options = action.EffectiveListenOptions;
            var held = HeldInputs(options, action.Owner.Device ?? InputManager.ActiveDevice);
            if (action.heldLastSample == null)
            {
                action.heldLastSample = held;
                return;
            }
            foreach (var source in held)
                if (!action.heldLastSample.Contains(source) && !action.pressedSinceListen.Contains(source))
                    action.pressedSinceListen.Add(source);
            action.heldLastSample = held;

            var released = action.pressedSinceListen.FirstOrDefault(source => !held.Contains(source));
            if (released is null)
                return;
            action.pressedSinceListen.Remove(released);
            action.TakeFoundBinding(released, options);
        }

        /// <summary>The inputs held now, as binding sources, limited by the listen options.</summary>
        static List<BindingSource> HeldInputs(BindingListenOptions options, InputDevice device)
        {
            var held = new List<BindingSource>();
            if (options.IncludeKeys)
            {
                var modifiers = new List<Key>();
                var keys = new List<Key>();
                foreach (Key key in Enum.GetValues(typeof(Key)))
                {
                    if (key == Key.None || !KeyBindingSource.IsKeyHeld(key))
                        continue;
                    if (KeyBindingSource.IsModifier(key))
                        modifiers.Add(key);
                    else
                        keys.Add(key);
                }
                if (options.IncludeModifiersAsFirstClassKeys)
                {
                    foreach (var key in modifiers.Concat(keys))
                        held.Add(new KeyBindingSource(key));
                }
                else
                {
                    foreach (var key in keys)
                        held.Add(new KeyBindingSource(modifiers.Append(key).ToArray()));
                }
            }
            if (options.IncludeMouseButtons || options.IncludeMouseScrollWheel)
            {
                foreach (Mouse control in Enum.GetValues(typeof(Mouse)))
                {
                    bool isButton = control >= Mouse.LeftButton && control <= Mouse.MiddleButton;
                    bool isScroll = control == Mouse.PositiveScrollWheel || control == Mouse.NegativeScrollWheel;
                    if ((isButton && options.IncludeMouseButtons) || (isScroll && options.IncludeMouseScrollWheel))
                    {
                        var source = new MouseBindingSource(control);
                        if (source.GetValue(device) > 0f)
                            held.Add(source);
                    }
                }
            }
            if (options.IncludeControllers && device != null)
            {
                foreach (var control in device.ControlsAbove(0.5f))
                    held.Add(new DeviceBindingSource(control));
            }
            return held;
        }

        void TakeFoundBinding(BindingSource source, BindingListenOptions options)
        {
            if (options.OnBindingFound != null && !options.OnBindingFound(this, source))
                return;
            if (!IsListeningForBinding)
                return;

            bool sameAsReplaced = replacingBinding != null && replacingBinding == source;
            if (!sameAsReplaced && HasBinding(source))
            {
                options.OnBindingRejected?.Invoke(this, source, BindingSourceRejectionType.DuplicateBindingOnAction);
                return;
            }

            if (!options.AllowDuplicateBindingsPerSet)
            {
                var others = Owner.Actions.Where(a => a != this && a.HasBinding(source)).ToList();
                if (others.Count > 0)
                {
                    if (!options.UnsetDuplicateBindingsOnSet)
                    {
                        options.OnBindingRejected?.Invoke(this, source, BindingSourceRejectionType.DuplicateBindingOnActionSet);
                        return;
                    }
                    foreach (var other in others)
                    {
                        other.RemoveBinding(source);
                        OnUnsetDuplicateBinding?.Invoke(other, source);
                    }
                }
            }

            if (!sameAsReplaced)
            {
                if (replacingBinding == null || !ReplaceBinding(replacingBinding, source))
                    AddBinding(source);
                DropOldestBeyondLimit(source, options.MaxAllowedBindingsPerType);
            }

            EndListening();
            options.OnBindingAdded?.Invoke(this, source);
            options.OnBindingEnded?.Invoke(this);
        }

        void DropOldestBeyondLimit(BindingSource added, int maxPerType)
        {
            if (maxPerType <= 0)
                return;
            var others = bindings.Where(b => b.BindingSourceType == added.BindingSourceType && b != added).ToList();
            int excess = others.Count + 1 - maxPerType;
            for (int i = 0; i < excess; i++)
                RemoveBinding(others[i]);
        }
    }

    /// <summary>A value from -1 to 1: the positive action's value minus the negative action's.</summary>
    public class PlayerOneAxisAction : OneAxisInputControl
    {
        readonly PlayerAction negativeAction, positiveAction;

        internal PlayerOneAxisAction(PlayerAction negativeAction, PlayerAction positiveAction)
        {
            this.negativeAction = negativeAction;
            this.positiveAction = positiveAction;
        }

        internal void UpdateValue() => Commit(positiveAction.RawValue - negativeAction.RawValue);
    }

    /// <summary>A Vector2 made from four actions (X = right - left, Y = up - down).</summary>
    public class PlayerTwoAxisAction : TwoAxisInputControl
    {
        readonly PlayerAction negativeX, positiveX, negativeY, positiveY;

        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            this.negativeX = negativeX;
            this.positiveX = positiveX;
            this.negativeY = negativeY;
            this.positiveY = positiveY;
        }

        internal void UpdateValue() =>
            Commit(positiveX.RawValue - negativeX.RawValue, positiveY.RawValue - negativeY.RawValue);
    }
}
