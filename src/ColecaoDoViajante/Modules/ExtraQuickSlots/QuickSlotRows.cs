/*
 * Rearranges the keyboard quick-slot panel's slots into a grid on each LateUpdate, once the panel
 * holds exactly 8 plus ExtraCount displays. On first use, or when the first slot's parent changes,
 * it forces a layout pass, caches each slot's position, the horizontal spacing and the scaled slot
 * height, and disables the LayoutGroup on every slot background so that later positions stick.
 * Each frame it then places slot i at column i modulo Columns and row i divided by Columns,
 * optionally centred on the canvas.
 */
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;

namespace ColecaoDoViajante.Modules.ExtraQuickSlots
{
    public sealed class QuickSlotRows : MonoBehaviour
    {
        /// <summary>
        /// Nothing happens until this is assigned.
        /// </summary>
        internal KeyboardQuickSlotPanel Panel;
        private RectTransform[] _slots;
        private Vector3[] _positions;
        private float _step;
        private float _height;

        private void LateUpdate()
        {
            if (Panel == null) return;
            var displays = (QuickSlotDisplay[])DisplaysField.GetValue(Panel);
            if (displays == null || displays.Length != 8 + ExtraQuickSlotsModule.ExtraCount || displays[0] == null) return;
            // The cache is rebuilt when it is empty or when the first display's parent changes; a
            // failed build clears _slots so the next frame tries again.
            if (_slots == null || _slots[0] != displays[0].transform.parent)
            {
                if (displays.Any(display => display == null)) return;
                _slots = displays.Select(display => display.transform.parent as RectTransform).ToArray();
                if (_slots.Any(slot => slot == null)) { _slots = null; return; }
                var parent = _slots[0].parent as RectTransform;
                if (parent != null) LayoutRebuilder.ForceRebuildLayoutImmediate(parent);
                _positions = _slots.Select(slot => slot.localPosition).ToArray();
                // Spacing is the horizontal distance between the first two slots; under 1 unit the
                // layout isn't usable yet, so caching is retried next frame.
                _step = Mathf.Abs(_positions[1].x - _positions[0].x);
                _height = _slots[0].rect.height * _slots[0].localScale.y;
                if (_step < 1f) { _slots = null; return; }
                foreach (var background in _slots.Select(slot => slot.parent).Distinct())
                {
                    var layout = background.GetComponent<LayoutGroup>();
                    if (layout != null) layout.enabled = false;
                }
            }

            int columns = ExtraQuickSlotsModule.Columns;
            float startX = _positions[0].x;
            if (ExtraQuickSlotsModule.Center.Value)
            {
                var canvas = Panel.GetComponentInParent<Canvas>();
                var canvasRect = canvas == null ? null : canvas.transform as RectTransform;
                if (canvasRect != null)
                {
                    Vector3 center = canvasRect.TransformPoint(canvasRect.rect.center);
                    float centerX = _slots[0].parent.InverseTransformPoint(center).x;
                    // Centres the row: with 8 columns and a step of 50, startX is centerX minus
                    // 175.
                    startX = centerX - (columns - 1) * _step / 2f;
                }
            }

            // With 8 columns, slot 10 goes to column 2, row 1; each row is the slot height plus 28
            // units above the last.
            for (int i = 0; i < _slots.Length; i++)
                _slots[i].localPosition = new Vector3(
                    startX + (i % columns) * _step,
                    _positions[0].y + (i / columns) * (_height + 28f),
                    _positions[i].z);
        }

        private static readonly System.Reflection.FieldInfo DisplaysField =
            HarmonyLib.AccessTools.Field(typeof(QuickSlotPanel), "m_quickSlotDisplays");
    }
}
