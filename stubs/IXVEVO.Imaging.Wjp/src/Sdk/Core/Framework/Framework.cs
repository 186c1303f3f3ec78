// Stand-in for the discovery core's framework library (IXVEVO.Imaging.Wjp.Sdk.Core.Framework):
// tracing, events, configuration items and the base exception, with the members 001 uses.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    public interface ITracer
    {
        void Debug(string message);
        void Debug(string format, params object[] args);
    }

    public static class InstrumentationFactory
    {
        public static ITracer CreateTracer(Type type)
        {
            return new Tracer(type.FullName);
        }

        /// <summary>Writes to the System.Diagnostics trace listeners of the process.</summary>
        private class Tracer : ITracer
        {
            private readonly string category;

            public Tracer(string category)
            {
                this.category = category;
            }

            public void Debug(string message)
            {
                Trace.WriteLine(message, category);
            }

            public void Debug(string format, params object[] args)
            {
                Trace.WriteLine(string.Format(format, args), category);
            }
        }
    }

    public static class ThreadUtil
    {
        /// <summary>Invokes the delegate on a pool thread; an exception it throws is traced, not raised.</summary>
        public static void FireAndForget(Delegate d, object[] args)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    d.DynamicInvoke(args);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("FireAndForget: " + ex, typeof(ThreadUtil).FullName);
                }
            });
        }
    }

    public enum OidType
    {
        Identification,
        Status,
        Supporting,
        Custom
    }

    public abstract class Event
    {
    }

    public interface IEventListener
    {
        void OnEvent(Event evt);
    }

    public interface IEventSubscription
    {
    }

    /// <summary>Hands each published event to the listeners subscribed to its type.</summary>
    public class EventRouter
    {
        private readonly List<KeyValuePair<IEventListener, Type>> subscriptions = new List<KeyValuePair<IEventListener, Type>>();

        public void SubscribeEvent(IEventListener listener, Type eventType)
        {
            lock (subscriptions)
            {
                subscriptions.Add(new KeyValuePair<IEventListener, Type>(listener, eventType));
            }
        }

        public void UnsubscribeEvent(IEventListener listener, Type eventType)
        {
            lock (subscriptions)
            {
                subscriptions.Remove(new KeyValuePair<IEventListener, Type>(listener, eventType));
            }
        }

        internal void Publish(Event evt)
        {
            List<IEventListener> listeners;
            lock (subscriptions)
            {
                listeners = subscriptions.FindAll(s => s.Value.IsInstanceOfType(evt)).ConvertAll(s => s.Key);
            }
            listeners.ForEach(l => l.OnEvent(evt));
        }
    }

    [Serializable]
    public class WjpException : Exception
    {
        public WjpException() { }
        public WjpException(string message) : base(message) { }
        public WjpException(string message, Exception inner) : base(message, inner) { }
        protected WjpException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>A named setting of the core, kept as XML.</summary>
    [Serializable]
    public abstract class ConfigurationItem
    {
        protected ConfigurationItem()
        {
        }

        protected ConfigurationItem(string name, string userId)
        {
            Name = name;
            UserId = userId;
        }

        public string Name { get; set; }

        public string UserId { get; set; }

        public virtual void FromXmlElement(XmlElement el)
        {
        }

        public virtual XmlElement ToXmlElement(XmlDocument doc)
        {
            return doc.CreateElement("value");
        }
    }

    /// <summary>
    /// The core's settings: items set by the program, else the appSettings key of the same name.
    /// </summary>
    public class ConfigurationHelper
    {
        private readonly Dictionary<string, ConfigurationItem> items = new Dictionary<string, ConfigurationItem>();

        public static ConfigurationHelper Instance { get; } = new ConfigurationHelper();

        public void SetConfigurationItem(ConfigurationItem item)
        {
            lock (items)
            {
                items[item.Name] = item;
            }
        }

        public ConfigurationItem GetConfigurationItem(string name)
        {
            lock (items)
            {
                ConfigurationItem item;
                if (items.TryGetValue(name, out item))
                {
                    return item;
                }
            }
            string value = ConfigurationManager.AppSettings[name];
            return value == null ? null : new AppSettingItem(name, value);
        }

        /// <summary>Returns the item's text, or null when it is not set.</summary>
        internal string GetValue(string name)
        {
            ConfigurationItem item = GetConfigurationItem(name);
            return item == null ? null : item.ToXmlElement(new XmlDocument()).InnerText;
        }

        private class AppSettingItem : ConfigurationItem
        {
            private readonly string value;

            public AppSettingItem(string name, string value) : base(name, null)
            {
                this.value = value;
            }

            public override XmlElement ToXmlElement(XmlDocument doc)
            {
                XmlElement el = doc.CreateElement("value");
                el.InnerText = value;
                return el;
            }
        }
    }
}
