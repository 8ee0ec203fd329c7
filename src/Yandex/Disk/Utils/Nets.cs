using System;
using Microsoft.Phone.Tasks;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Utils;

namespace Yandex.Disk.Utils
{
    public static class Nets
    {
        /// <summary>
        /// False, with a message to the user, when the phone is offline.
        /// </summary>
        public static bool CheckConnection()
        {
            if (NetHelpers.IsConnected())
                return true;
            ToastHelper.Show(Lang.ErrConnection);
            return false;
        }

        /// <summary>
        /// Hands a public link to the share target the user chose: 0 a text message, 1 an e-mail,
        /// 2 the social networks.
        /// </summary>
        public static void FinishGetLinks(int target, string link)
        {
            switch (target)
            {
                case 0:
                    new SmsComposeTask { Body = link }.Show();
                    break;
                case 1:
                    new EmailComposeTask { Body = link }.Show();
                    break;
                default:
                    new ShareLinkTask { LinkUri = new Uri(link) }.Show();
                    break;
            }
        }
    }
}
