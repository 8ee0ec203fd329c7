/*
 * Shows toast notifications built from the ToastText03 template, whose first text element takes
 * the heading and whose second takes the body. Each method fills the template and shows it at
 * once. The ShowWithParam variants also set the launch attribute on the root toast element, so the
 * value reaches the app when the toast activates it. Overloads without a body leave the second
 * line empty.
 */
using Windows.UI.Notifications;

namespace Yandex.Disk.WP.Utils
{
    public static class ToastHelper
    {        
        public static void Show(string head)
        {
            ToastTemplateType toastTemplate = ToastTemplateType.ToastText03;
            var toastXml = ToastNotificationManager.GetTemplateContent(toastTemplate);

            // The template's text nodes come back in document order, so index 0 is the heading
            // line and index 1 the body line.
            var toastTextElements = toastXml.GetElementsByTagName("text");
            toastTextElements[0].AppendChild(toastXml.CreateTextNode(head));
            var toast = new ToastNotification(toastXml);
            ToastNotificationManager.CreateToastNotifier().Show(toast);
        }

        public static void Show(string head, string body)
        {
            ToastTemplateType toastTemplate = ToastTemplateType.ToastText03;
            var toastXml = ToastNotificationManager.GetTemplateContent(toastTemplate);

            var toastTextElements = toastXml.GetElementsByTagName("text");
            toastTextElements[0].AppendChild(toastXml.CreateTextNode(head));
            toastTextElements[1].AppendChild(toastXml.CreateTextNode(body));
            var toast = new ToastNotification(toastXml);
            ToastNotificationManager.CreateToastNotifier().Show(toast);
        }

        public static void ShowWithParam(string head, string body, string param)
        {
            var toastTemplate = ToastTemplateType.ToastText03;
            var toastXml = ToastNotificationManager.GetTemplateContent(toastTemplate);
            // SelectSingleNode returns an IXmlNode, so it is later cast to XmlElement to reach
            // SetAttribute.
            var toastNode = toastXml.SelectSingleNode("/toast");
            var toastTextElements = toastXml.GetElementsByTagName("text");
            toastTextElements[0].AppendChild(toastXml.CreateTextNode(head));
            toastTextElements[1].AppendChild(toastXml.CreateTextNode(body));                                   
            ((Windows.Data.Xml.Dom.XmlElement)toastNode).SetAttribute("launch", param);
            var toast = new ToastNotification(toastXml);
            ToastNotificationManager.CreateToastNotifier().Show(toast);
        }

        public static void ShowWithParam(string head, string param)
        {
            var toastTemplate = ToastTemplateType.ToastText03;
            var toastXml = ToastNotificationManager.GetTemplateContent(toastTemplate);
            var toastNode = toastXml.SelectSingleNode("/toast");
            var toastTextElements = toastXml.GetElementsByTagName("text");
            // Unlike the other ShowWithParam overload, only the first text element is filled.
            toastTextElements[0].AppendChild(toastXml.CreateTextNode(head));
            ((Windows.Data.Xml.Dom.XmlElement)toastNode).SetAttribute("launch", param);
            var toast = new ToastNotification(toastXml);
            ToastNotificationManager.CreateToastNotifier().Show(toast);
        }
    }
}
