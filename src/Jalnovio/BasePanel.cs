using System.Collections.Generic;
using UnityEngine;

namespace Jalnovio
{
    /// <summary>
    /// A screen that PanelsManager opens by id (the name of the panel's GameObject). Each panel shows
    /// and hides itself in these four calls; the base versions do nothing.
    /// </summary>
    public class BasePanel : MonoBehaviour
    {
        /// <summary>
        /// Called by PanelsManager.Open with the caller's parameters, which may be null.
        /// </summary>
        public virtual void Open(Dictionary<string, object> panelParams = null)
        {
        }

        /// <summary>
        /// Called when the panel is left through PanelsManager.Back or PanelsManager.Close.
        /// </summary>
        public virtual void Close()
        {
        }

        /// <summary>
        /// Called when another panel is opened on top of this one.
        /// </summary>
        public virtual void Pause()
        {
        }

        /// <summary>
        /// Called when PanelsManager.Back returns to this panel.
        /// </summary>
        public virtual void Resume()
        {
        }
    }
}
