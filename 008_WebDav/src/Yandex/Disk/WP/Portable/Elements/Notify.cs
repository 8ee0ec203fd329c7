using System.ComponentModel;
using System.Threading;
using System.Runtime.Serialization;

namespace Yandex.Disk.WP.Portable.Elements
{
   [DataContract]
   public class Notify : INotifyPropertyChanged
   {
      /// <summary>
      /// An empty handler means raising the event on a constructed object needs no null check.
      /// </summary>
      private PropertyChangedEventHandler m_propertyChanged = new PropertyChangedEventHandler((param0, param1) =>
      {
      });
      
       public event PropertyChangedEventHandler PropertyChanged
       {
           add
           {
               PropertyChangedEventHandler event2;
               PropertyChangedEventHandler m_propertyChanged = this.m_propertyChanged;
               // Combine builds a new delegate; CompareExchange stores it only if no other thread
               // replaced the field meanwhile, otherwise the loop retries with the newer value.
               do
               {
                   event2 = m_propertyChanged;
                   PropertyChangedEventHandler combined = (PropertyChangedEventHandler)System.Delegate.Combine(event2, value);
                   m_propertyChanged = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.m_propertyChanged, combined, event2);
               }
               while (m_propertyChanged != event2);
           }
           remove
           {
               PropertyChangedEventHandler event2;
               PropertyChangedEventHandler m_propertyChanged = this.m_propertyChanged;
               do
               {
                   event2 = m_propertyChanged;
                   PropertyChangedEventHandler remaining = (PropertyChangedEventHandler)System.Delegate.Remove(event2, value);
                   m_propertyChanged = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.m_propertyChanged, remaining, event2);
               }
               while (m_propertyChanged != event2);
           }
       }

      public void NotifyPropertyChanged(string propertyName)
      {
         // Deserialization skips field initializers, so the field can be null here; restoring an
         // empty handler lets the call below run with no listeners.
         if (this.m_propertyChanged == null)
         {
            this.m_propertyChanged = new PropertyChangedEventHandler((param0, param1) =>
               { });
         }
         this.m_propertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
   }
}
