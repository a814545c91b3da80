// Stand-in for SideLoader's custom keybindings: actions added to the game's keyboard settings (the mod is not available here).
using UnityEngine;

namespace SideLoader
{
    public enum KeybindingsCategory { QuickSlot }
    public enum ControlType { Keyboard }

    public static class CustomKeybindings
    {
        public static void AddAction(string name, KeybindingsCategory category, ControlType controlType = ControlType.Keyboard)
        {
            if (KeyboardSettings.Find(name) == null)
                KeyboardSettings.Bindings.Add(new KeyboardSettings.Binding { Name = name, Category = "Quick Slots" });
        }

        public static bool GetKeyDown(string name)
        {
            var binding = KeyboardSettings.Find(name);
            return binding != null && binding.Key != KeyCode.None && Input.GetKeyDown(binding.Key);
        }
    }
}
