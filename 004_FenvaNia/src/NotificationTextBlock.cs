/*
 * A TextBlock that acts as an assertive live region. Setting a notification updates its text,
 * automation name and ID, then raises LiveRegionChanged so a screen reader announces the text
 * right away.
 */
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace FenvaNia
{
    /// <summary>
    /// 通知の文字列をスクリーンリーダーに読み上げさせる（ライブリージョン）
    /// </summary>
    public class NotificationTextBlock : TextBlock
    {
        public NotificationTextBlock()
        {
            AutomationProperties.SetLiveSetting(this, AutomationLiveSetting.Assertive);
        }

        /// <summary>
        /// 文字列を設定し、ライブリージョンの変更を通知する
        /// </summary>
        /// <param name="text">読み上げる文字列</param>
        /// <param name="activityId">通知の種類を表すID</param>
        public void RaiseNotificationEvent(string text, string activityId)
        {
            Text = text;
            // The automation name and ID are set alongside Text so the peer exposes the new text
            // and the given activity ID with the event.
            AutomationProperties.SetName(this, text);
            AutomationProperties.SetAutomationId(this, activityId);
            // FromElement returns an existing peer and CreatePeerForElement builds one if none
            // exists yet; the null check covers the case where neither yields a peer.
            var peer = UIElementAutomationPeer.FromElement(this) ?? UIElementAutomationPeer.CreatePeerForElement(this);
            if (peer != null)
            {
                peer.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            }
        }
    }
}
