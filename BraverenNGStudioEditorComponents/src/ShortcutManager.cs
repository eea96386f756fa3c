/*
 * Dispatches key presses to commands bound to a key and modifier combination, unless that
 * combination is excluded for an element that currently holds keyboard focus. AddShortcut and
 * AddExclusion fill two dictionaries. OnKeyDown is meant to be attached as a KeyDown handler: it
 * walks the command dictionary and asks IsExcluded about each match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.Import
{
    public class ShortcutManager
    {
        public void AddShortcut(Key shortcutKey, ModifierKeys modifiers, ICommand command)
        {
            // Shortcut compares by reference, so a repeated combination never throws here; the
            // same key and modifiers can be bound to several commands.
            _commands.Add(new Shortcut { Key = shortcutKey, ModifierKeys = modifiers }, command);
        }

        public void AddShortcut(Key shortcutKey, ICommand command)
        {
            AddShortcut(shortcutKey, ModifierKeys.None, command);
        }

        public void RemoveShortcut(Key shortcutKey, ModifierKeys modifiers, ICommand command)
        {
            // ToList is needed before Clear because Except and Where read _commands lazily; every
            // entry matching key, modifiers and command is dropped, and the rest are re-added.
            var remainder = _commands.Except(_commands.Where(x => x.Value == command && x.Key.Key == shortcutKey && x.Key.ModifierKeys == modifiers)).ToList();
            _commands.Clear();
            foreach (var pair in remainder)
            {
                _commands.Add(pair.Key, pair.Value);
            }
        }

        public void RemoveShortcut(Key shortcutKey, ICommand command)
        {
            RemoveShortcut(shortcutKey, ModifierKeys.None, command);
        }

        public void AddExclusion(Key shortcutKey, ModifierKeys modifiers, IInputElement element)
        {
            _exclusions.Add(new Shortcut { Key = shortcutKey, ModifierKeys = modifiers }, element);
        }

        public void AddExclusion(Key shortcutKey, IInputElement element)
        {
            AddExclusion(shortcutKey, ModifierKeys.None, element);
        }

        public void RemoveElementExclusion(IInputElement element)
        {
            // Keys are copied into a list first so the dictionary is not modified while it is
            // enumerated.
            foreach (var shortcut in _exclusions.Where(keyValuePair => keyValuePair.Value == element).Select(keyValuePair => keyValuePair.Key).ToList())
            {
                _exclusions.Remove(shortcut);
            }
        }

        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            foreach (var pair in _commands)
            {
                // Modifiers must match exactly: a Control+S shortcut does not fire for
                // Control+Shift+S, because Keyboard.Modifiers is then Control|Shift. Once one
                // command runs, Handled blocks the rest, while an entry whose CanExecute is false
                // is skipped so another binding of the same combination can run.
                if (!e.Handled && e.Key == pair.Key.Key && Keyboard.Modifiers == pair.Key.ModifierKeys && !IsExcluded(e.Key, Keyboard.Modifiers) &&
                    pair.Value.CanExecute(null))
                {
                    pair.Value.Execute(null);
                    e.Handled = true;
                }
            }
        }

        private bool IsExcluded(Key shortcutKey, ModifierKeys modifiers)
        {
            foreach (var pair in _exclusions)
            {
                // An exclusion applies only while keyboard focus is inside its element.
                if (pair.Key.Key == shortcutKey && pair.Key.ModifierKeys == modifiers && pair.Value.IsKeyboardFocusWithin)
                {
                    return true;
                }
            }
            return false;
        }

        private class Shortcut
        {
            public Key Key { get; set; }
            public ModifierKeys ModifierKeys { get; set; }
            public override string ToString()
            {
                var stringBuilder = new System.Text.StringBuilder();
                // Modifiers are written in a fixed order, so Control|Shift with Key.S gives
                // Control+Shift+S.
                if ((ModifierKeys & ModifierKeys.Control) != 0)
                    stringBuilder.Append("Control+");
                if ((ModifierKeys & ModifierKeys.Alt) != 0)
                    stringBuilder.Append("Alt+");
                if ((ModifierKeys & ModifierKeys.Shift) != 0)
                    stringBuilder.Append("Shift+");
                if ((ModifierKeys & ModifierKeys.Windows) != 0)
                    stringBuilder.Append("Windows+");
                stringBuilder.Append(Key.ToString());
                return stringBuilder.ToString();
            }
        }

        private Dictionary<Shortcut, ICommand> _commands = new Dictionary<Shortcut, ICommand>();

        private Dictionary<Shortcut, IInputElement> _exclusions = new Dictionary<Shortcut, IInputElement>();
    }
}
