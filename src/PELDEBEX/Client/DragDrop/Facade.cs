/*
 * Keeps a process-wide, locked list of supported drops; each entry ties a control to a data type,
 * a move flag, a priority, and an effect and action callback. Registration adds entries, and the
 * lower-case methods also wire the control's DragOver and DragDrop once to the shared handlers. On
 * drag over or drop, Find picks the highest-priority entry for the control whose data type is
 * present and whose move flag matches the Shift key. Payload then shapes the data before the
 * callbacks get it. RemoveSupportedDrop clears all entries of a control and unhooks the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Framework.DragDrop;
using PELDEBEX.Client.Framework.Generic;

namespace PELDEBEX.Client.DragDrop
{
    /// <summary>
    /// Drops that controls support: for a dragged data type, a drop (the items as an array of the data's type)
    /// or, when dragged with Shift, a move (the dragged data itself).
    /// </summary>
    public static class Facade
    {
        #region Fields

        /// <summary>
        /// Shared by every control that registers; each read and write takes a lock on it.
        /// </summary>
        private static readonly List<SupportedDrop> s_drops = new List<SupportedDrop>();

        #endregion

        #region Registration

        public static void addSupportedDrop(Control target, Type dataType, int priority, string moduleId, string key, DropEffectDelegate effect, DropActionDelegate action)
        {
            Add(target, dataType, false, true, priority, effect, action);
        }

        public static void addSupportedDrop(Control target, Type dataType, DropType dropType, int priority, string moduleId, string key, DropEffectDelegate effect, DropActionDelegate action)
        {
            // Only DropType.MoveDrop registers a move; every other drop type registers a plain
            // drop.
            Add(target, dataType, dropType == DropType.MoveDrop, true, priority, effect, action);
        }

        public static void AddSupportedDrop(Control target, Type dataType, int priority, string moduleId, string key, DropEffectDelegate effect, DropActionDelegate action)
        {
            // The upper-case versions register without hooking the control, so its own drag
            // handlers must call GetDropEffect and DoDropAction.
            Add(target, dataType, false, false, priority, effect, action);
        }

        public static void AddSupportedDrop(Control target, Type dataType, DragDropAction dropAction, int priority, string moduleId, string key, DropEffectDelegate effect, DropActionDelegate action)
        {
            // Only DragDropAction.Move counts as a move.
            Add(target, dataType, dropAction == DragDropAction.Move, false, priority, effect, action);
        }

        public static void removeSupportedDrop(Control target)
        {
            RemoveSupportedDrop(target);
        }

        public static void RemoveSupportedDrop(Control target)
        {
            // Removes every entry of the control, whichever method added it; unhooking a handler
            // that was never added has no effect.
            lock (s_drops)
                s_drops.RemoveAll(d => d.Target == target);
            target.DragOver -= OnDragOver;
            target.DragDrop -= OnDragDrop;
        }

        #endregion

        #region Drop

        /// <summary>
        /// the effect of the drop the target supports for the dragged data (None: no such drop)
        /// </summary>
        public static DragDropEffects GetDropEffect(Control target, DragEventArgs e, IDragParam param)
        {
            SupportedDrop drop = Find(target, e);
            // With no matching entry the effect is None, which refuses the drop during DragOver.
            return drop == null ? DragDropEffects.None : drop.Effect(Payload(drop, e), param);
        }

        /// <summary>
        /// runs the drop the target supports for the dragged data
        /// </summary>
        public static void DoDropAction(Control target, DragEventArgs e, IDragParam param)
        {
            SupportedDrop drop = Find(target, e);
            if (drop != null)
                drop.Action(Payload(drop, e), param);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// records a supported drop; with ifTarget the control also becomes a drop target that runs it
        /// (otherwise the control's own drag handlers ask for it)
        /// </summary>
        private static void Add(Control target, Type dataType, bool ifMove, bool ifTarget, int priority, DropEffectDelegate effect, DropActionDelegate action)
        {
            lock (s_drops)
            {
                // Handlers are hooked only when the control has no entries yet, so registering
                // several types for one control subscribes only once. A control first registered
                // through an upper-case method is therefore not hooked by a later lower-case call.
                if (ifTarget && !s_drops.Any(d => d.Target == target))
                {
                    target.AllowDrop = true;
                    target.DragOver += OnDragOver;
                    target.DragDrop += OnDragDrop;
                }
                s_drops.Add(new SupportedDrop(target, dataType, ifMove, priority, effect, action));
            }
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            // The shared handlers pass no IDragParam, so callbacks reached this way receive null.
            e.Effect = GetDropEffect((Control)sender, e, null);
        }

        private static void OnDragDrop(object sender, DragEventArgs e)
        {
            DoDropAction((Control)sender, e, null);
        }

        private static SupportedDrop Find(Control target, DragEventArgs e)
        {
            // Bit 4 of KeyState is the Shift key: with Shift held only move entries match, and
            // without it only plain drops match.
            bool ifMove = (e.KeyState & 4) != 0;
            // An entry must match the target, the move flag and a present data type; null Data
            // matches nothing. OrderByDescending is stable, so among equal priorities the entry
            // registered first wins.
            lock (s_drops)
                return s_drops.Where(d => d.Target == target && d.IfMove == ifMove && e.Data != null && e.Data.GetDataPresent(d.DataType))
                              .OrderByDescending(d => d.Priority).FirstOrDefault();
        }

        /// <summary>
        /// the dragged data as the drop's callbacks take it
        /// </summary>
        private static object Payload(SupportedDrop drop, DragEventArgs e)
        {
            object data = e.Data.GetData(drop.DataType);
            // A move receives the data object exactly as dragged.
            if (drop.IfMove)
                return data;

            IDragItem dragItem = data as IDragItem;
            // A drag item hands over its Items instead of itself.
            if (dragItem != null)
                return dragItem.Items;

            // Any other single object is wrapped in a one-element array of the drop's data type;
            // for example, a lone Document registered under typeof(Document) arrives as a Document
            // array of length 1.
            Array items = Array.CreateInstance(drop.DataType, 1);
            items.SetValue(data, 0);
            return items;
        }

        #endregion

        private class SupportedDrop
        {
            public SupportedDrop(Control target, Type dataType, bool ifMove, int priority, DropEffectDelegate effect, DropActionDelegate action)
            {
                Target = target;
                DataType = dataType;
                IfMove = ifMove;
                Priority = priority;
                Effect = effect;
                Action = action;
            }

            public Control Target { get; private set; }
            public Type DataType { get; private set; }
            public bool IfMove { get; private set; }
            public int Priority { get; private set; }
            public DropEffectDelegate Effect { get; private set; }
            public DropActionDelegate Action { get; private set; }
        }
    }
}
