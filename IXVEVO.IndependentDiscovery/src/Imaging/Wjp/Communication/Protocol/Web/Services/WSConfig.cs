using System;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Management;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Transfer;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services
{
	/// <summary>
	/// WS-* configuration data and routines.
	/// </summary>
	public static class WSConfig
	{
		// The following time spans are used when dealing with the underlying
		// .net Binding which is used to contact devices.  The maximum size of the
		// item received and the binding contact timeouts are defined here.

		/// <summary>
		/// Gets the binding open timeout.
		/// </summary>
		/// <param name="configXmlFileName">The config XML file name.</param>
		/// <returns></returns>
		public static int GetBindingOpenTimeout(string configXmlFileName)
		{
			// A missing item or a null value throws ConfigurationException, which callers can
			// catch to substitute and store a default. A value that is not numeric throws
			// FormatException from Convert.ToInt32 instead.
			ConfigurationItemString val = (ConfigurationItemString)
				ConfigurationHelper.Instance.GetConfigurationItem("ITransfer.BindingOpenTimeout");
			if (val != null && val.StringValue != null)
				return Convert.ToInt32(val.StringValue);
			else
				throw new ConfigurationException();

		}
		/// <summary>
		/// Sets the binding open timeout.
		/// </summary>
		/// <param name="timeout">The timeout.</param>
		/// <param name="configXmlFileName">The config XML file name.</param>
		public static void SetBindingOpenTimeout(int timeout, string configXmlFileName)
		{
			// The value is stored as its decimal string under the item name, replacing any earlier
			// entry with that name.
			ConfigurationHelper ch = ConfigurationHelper.Instance;
			ConfigurationItemString cis = new ConfigurationItemString(
				"ITransfer.BindingOpenTimeout", null);
			cis.StringValue = timeout.ToString();
			ch.SetConfigurationItem(cis);
		}
		/// <summary>
		/// Gets the binding close timeout.
		/// </summary>
		/// <param name="configXmlFileName">The config XML file name.</param>
		/// <returns></returns>
		public static int GetBindingCloseTimeout(string configXmlFileName)
		{
			// Same rule as the open timeout: an absent item or null value throws
			// ConfigurationException, and a non-numeric string throws FormatException.
			ConfigurationItemString val = (ConfigurationItemString)
				ConfigurationHelper.Instance.GetConfigurationItem("ITransfer.BindingCloseTimeout");
			if (val != null && val.StringValue != null)
				return Convert.ToInt32(val.StringValue);
			else
				throw new ConfigurationException();
		}
		/// <summary>
		/// Sets the binding close timeout.
		/// </summary>
		/// <param name="timeout">The timeout.</param>
		/// <param name="configXmlFileName">The config XML file name.</param>
		public static void SetBindingCloseTimeout(int timeout, string configXmlFileName)
		{
			// Stored as a decimal string, the same way as the open timeout.
			ConfigurationHelper ch = ConfigurationHelper.Instance;
			ConfigurationItemString cis = new ConfigurationItemString(
				"ITransfer.BindingCloseTimeout", null);
			cis.StringValue = timeout.ToString();
			ch.SetConfigurationItem(cis);
		}
		/// <summary>
		/// Gets the binding send timeout.
		/// </summary>
		/// <param name="configXmlFileName">The config XML file name.</param>
		/// <returns></returns>
		public static int GetBindingSendTimeout(string configXmlFileName)
		{
			// An absent item or null value throws ConfigurationException.
			ConfigurationItemString val = (ConfigurationItemString)
				ConfigurationHelper.Instance.GetConfigurationItem("ITransfer.BindingSendTimeout");
			if (val != null && val.StringValue != null)
				return Convert.ToInt32(val.StringValue);
			else
				throw new ConfigurationException();
		}
		/// <summary>
		/// Sets the binding send timeout.
		/// </summary>
		/// <param name="timeout">The timeout.</param>
		/// <param name="configXmlFileName">The config XML file name.</param>
		public static void SetBindingSendTimeout(int timeout, string configXmlFileName)
		{
			// Stored as a decimal string, the same way as the other timeouts.
			ConfigurationHelper ch = ConfigurationHelper.Instance;
			ConfigurationItemString cis = new ConfigurationItemString(
				"ITransfer.BindingSendTimeout", null);
			cis.StringValue = timeout.ToString();
			ch.SetConfigurationItem(cis);
		}
		/// <summary>
		/// Gets the binding receive timeout.
		/// </summary>
		/// <param name="configXmlFileName">The config XML file name.</param>
		/// <returns></returns>
		public static int GetBindingReceiveTimeout(string configXmlFileName)
		{
			// An absent item or null value throws ConfigurationException.
			ConfigurationItemString val = (ConfigurationItemString)
				ConfigurationHelper.Instance.GetConfigurationItem("ITransfer.BindingReceiveTimeout");
			if (val != null && val.StringValue != null)
				return Convert.ToInt32(val.StringValue);
			else
				throw new ConfigurationException();
		}
		/// <summary>
		/// Sets the binding receive timeout.
		/// </summary>
		/// <param name="timeout">The timeout.</param>
		/// <param name="configXmlFileName">The config XML file name.</param>
		public static void SetBindingReceiveTimeout(int timeout, string configXmlFileName)
		{
			// Stored as a decimal string, the same way as the other timeouts.
			ConfigurationHelper ch = ConfigurationHelper.Instance;
			ConfigurationItemString cis = new ConfigurationItemString(
				"ITransfer.BindingReceiveTimeout", null);
			cis.StringValue = timeout.ToString();
			ch.SetConfigurationItem(cis);
		}
		/// <summary>
		/// Gets the binding max received message size.
		/// </summary>
		/// <param name="configXmlFileName">The config XML file name.</param>
		/// <returns></returns>
		public static int GetBindingMaxReceivedMessageSize(string configXmlFileName)
		{
			// An absent item or null value throws ConfigurationException. The value is read as an
			// Int32, so sizes above 2147483647 cannot be represented.
			ConfigurationItemString val = (ConfigurationItemString)
				ConfigurationHelper.Instance.GetConfigurationItem("ITransfer.BindingMaxReceivedMessageSize");
			if (val != null && val.StringValue != null)
				return Convert.ToInt32(val.StringValue);
			else
				throw new ConfigurationException();
		}
		/// <summary>
		/// Sets the binding max received message size.
		/// </summary>
		/// <param name="msgSize">Size of the MSG.</param>
		/// <param name="configXmlFileName">The config XML file name.</param>
		public static void SetBindingMaxReceivedMessageSize(int msgSize, string configXmlFileName)
		{
			// Stored as a decimal string, the same way as the timeouts.
			ConfigurationHelper ch = ConfigurationHelper.Instance;
			ConfigurationItemString cis = new ConfigurationItemString(
				"ITransfer.BindingMaxReceivedMessageSize", null);
			cis.StringValue = msgSize.ToString();
			ch.SetConfigurationItem(cis);
		}
	}
}
