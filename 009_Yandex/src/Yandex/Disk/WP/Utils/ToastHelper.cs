using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace Yandex.Disk.WP.Utils
{
	public static class ToastHelper
	{
		public static void Show(string head)
		{

			var toastTemplate = ToastTemplateType.ToastText03;
			var toastXml = ToastNotificationManager.GetTemplateContent(toastTemplate);

			var stringElements = toastXml.GetElementsByTagName("text");
			// ToastText03 has two text elements; index 0 is the heading, and leaving index 1 empty
			// shows the heading alone.
			stringElements[0].AppendChild(toastXml.CreateTextNode(head));

			var toast = new ToastNotification(toastXml);
			ToastNotificationManager.CreateToastNotifier().Show(toast);
		}

		public static void Show(string head, string body)
		{

			var toastTemplate = ToastTemplateType.ToastText03;
			var toastXml = ToastNotificationManager.GetTemplateContent(toastTemplate);

			var stringElements = toastXml.GetElementsByTagName("text");
			stringElements[0].AppendChild(toastXml.CreateTextNode(head));
			// Index 1 is the body text under the heading.
			stringElements[1].AppendChild(toastXml.CreateTextNode(body));

			var toast = new ToastNotification(toastXml);
			ToastNotificationManager.CreateToastNotifier().Show(toast);
		}

		public static void ShowWithParam(string head, string body, string param)
		{

			var toastTemplate = ToastTemplateType.ToastText03;
			var toastXml = ToastNotificationManager.GetTemplateContent(toastTemplate);

			// The launch attribute goes on the root toast element, so that element is fetched
			// before the text slots are filled.
			IXmlNode toastNode = toastXml.SelectSingleNode("/toast");
			var stringElements = toastXml.GetElementsByTagName("text");
			
			stringElements[0].AppendChild(toastXml.CreateTextNode(head));
			stringElements[1].AppendChild(toastXml.CreateTextNode(body));
			((XmlElement)toastNode).SetAttribute("launch", param);

			var toast = new ToastNotification(toastXml);
			ToastNotificationManager.CreateToastNotifier().Show(toast);
		}
		
		
		public static void ShowWithParam(string head, string param)
		{

			var toastTemplate = ToastTemplateType.ToastText03;
			var toastXml = ToastNotificationManager.GetTemplateContent(toastTemplate);

			IXmlNode toastNode = toastXml.SelectSingleNode("/toast");
			var stringElements = toastXml.GetElementsByTagName("text");

			stringElements[0].AppendChild(toastXml.CreateTextNode(head));
			((XmlElement)toastNode).SetAttribute("launch", param);

			var toast = new ToastNotification(toastXml);
			ToastNotificationManager.CreateToastNotifier().Show(toast);
		}
	}
}
