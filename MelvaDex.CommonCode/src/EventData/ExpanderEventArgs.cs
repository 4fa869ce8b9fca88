using System;

namespace MelvaDex.CommonCode.EventData
{
    public class ExpanderEventArgs : EventArgs
    {
        /// <summary>
        /// Header of the expander that was tapped.
        /// </summary>
        public string ExpanderHeader { get; set; }
    }
}
