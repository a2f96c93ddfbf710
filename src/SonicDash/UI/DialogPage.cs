/*
 * Dialog pages close through the shared DialogSystem queue and bind their canvas to the Dialog
 * Camera tag.
 */
using UnityEngine;

namespace SonicDash.UI
{
    public class DialogPage : GuiPage
    {
        public override void Close()
        {
            DialogSystem.Instance.CloseCurrentPage();
        }

        protected override string CameraTagForCanvas()
        {
            return "Dialog Camera";
        }
    }
}
