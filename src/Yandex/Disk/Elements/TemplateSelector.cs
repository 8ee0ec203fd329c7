/*
 * Chooses an item template for a list. While the shared static flag def is true, every item gets
 * NetFileTemplate. Otherwise image NetFile items get NetFileImageTemplate, and all other items,
 * including null or non-NetFile items, get NetFileSmall.
 */
using System.Windows;
using Yandex.Disk.WP.Models.Files;


namespace Yandex.Disk.Elements
{
    public class TemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Because this flag is static, changing it affects every TemplateSelector instance. It is
        /// read on each SelectTemplate call, so only items templated afterwards see the change.
        /// </summary>
        public static bool def = true;

        DataTemplate _NetFileTemplate;
        public DataTemplate NetFileTemplate
        {
            get
            {
                return _NetFileTemplate;
            }
            set
            {
                _NetFileTemplate = value;
            }
        }
        DataTemplate _NetFileSmall;
        public DataTemplate NetFileSmall
        {
            get
            {
                return _NetFileSmall;
            }
            set
            {
                _NetFileSmall = value;
            }
        }
        DataTemplate _NetFileImageTemplate;
        public DataTemplate NetFileImageTemplate
        {
            get
            {
                return _NetFileImageTemplate;
            }
            set
            {
                _NetFileImageTemplate = value;
            }
        }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if(def)
                return this.NetFileTemplate;
            var file = item as NetFile;
            if (file != null)
                if (file.IsImage)
                    return NetFileImageTemplate;
            return NetFileSmall;
        }
    }
}
