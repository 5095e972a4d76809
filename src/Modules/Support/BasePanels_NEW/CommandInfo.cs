/*
 * Holds the settings for one bar command: resource ids for its caption and hint, an icon index,
 * layout flags, an optional edit value and two callbacks. The constructor copies each argument
 * into its matching settable property, and EditValue defaults to null.
 */
using System;

using DevExpress.XtraBars;

using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Language;
using PELDEBEX.ServerCluster.Entity;

namespace PELDEBEX.Library.BasePanels
{
    public class CommandInfo
    {
        public string CaptionId { get; set; }

        public string HintId { get; set; }

        public int IconIndex { get; set; }

        public bool ShowCaption { get; set; }

        public bool BeginGroup { get; set; }

        /// <summary>
        /// Both callbacks return nothing, so whatever they decide has to be applied through the
        /// BarItem and AccessRight they receive.
        /// </summary>
        public Action<BarItem, AccessRight> OnExecute { get; set; }

        public Action<BarItem, AccessRight> CanExecute { get; set; }

        public object EditValue { get; set; }

        public CommandInfo(string captionId, string hintId, int iconIndex, bool showCaption, bool beginGroup, Action<BarItem, AccessRight> onExecute, Action<BarItem, AccessRight> canExecute, object editValue = null)
        {
            this.CaptionId = captionId;
            this.HintId = hintId;
            this.IconIndex = iconIndex;
            this.ShowCaption = showCaption;
            this.BeginGroup = beginGroup;
            this.OnExecute = onExecute;
            this.CanExecute = canExecute;
            this.EditValue = editValue;
        }

    }
}
