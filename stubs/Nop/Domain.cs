// Stand-in for nopCommerce (stubs/Nop): the domain classes and settings that TelroTor names. Not nopCommerce itself.
using System;

namespace Nop.Core.Domain
{
    /// <summary>
    /// Empty here, as are most settings classes below, while in nopCommerce these classes carry
    /// their settings as properties.
    /// </summary>
    public class StoreInformationSettings
    {
    }
}

namespace Nop.Core.Domain.Catalog
{
    public class CatalogSettings
    {
    }

    public class Product : BaseEntity
    {
    }
}

namespace Nop.Core.Domain.Common
{
    public class CommonSettings
    {
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public string Email { get; set; }
    }

    public static class NopCustomerDefaults
    {
        public static string FirstNameAttribute => "FirstName";

        public static string LastNameAttribute => "LastName";

        public static string AdminAreaStoreScopeConfigurationAttribute => "AdminAreaStoreScopeConfiguration";
    }
}

namespace Nop.Core.Domain.Directory
{
    public class CurrencySettings
    {
    }
}

namespace Nop.Core.Domain.Messages
{
    public class EmailAccount : BaseEntity
    {
        public string Email { get; set; }

        public string DisplayName { get; set; }
    }

    public class EmailAccountSettings
    {
        public int DefaultEmailAccountId { get; set; }
    }

    public class MessageTemplatesSettings
    {
    }

    public class MessageTemplate : BaseEntity
    {
        public string Name { get; set; }

        public string BccEmailAddresses { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public int? AttachedDownloadId { get; set; }

        public int EmailAccountId { get; set; }

        public int? DelayBeforeSend { get; set; }

        public MessageDelayPeriod DelayPeriod { get; set; }

        /// <summary>
        /// 0 for every store.
        /// </summary>
        public int StoreId { get; set; }
    }

    public enum MessageDelayPeriod
    {
        Hours = 0,
        Days = 1
    }

    public static class MessageDelayPeriodExtensions
    {
        public static int ToHours(this MessageDelayPeriod period, int value)
        {
            // Any period but Days gives the value unchanged in this stub, while nopCommerce throws
            // for a period it does not know.
            return period == MessageDelayPeriod.Days ? value * 24 : value;
        }
    }

    public enum QueuedEmailPriority
    {
        Low = 0,
        High = 5
    }

    public class QueuedEmail : BaseEntity
    {
        public QueuedEmailPriority Priority { get; set; }

        public string From { get; set; }

        public string FromName { get; set; }

        public string To { get; set; }

        public string ToName { get; set; }

        public string ReplyTo { get; set; }

        public string ReplyToName { get; set; }

        public string CC { get; set; }

        public string Bcc { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public string AttachmentFilePath { get; set; }

        public string AttachmentFileName { get; set; }

        public int? AttachedDownloadId { get; set; }

        public DateTime CreatedOnUtc { get; set; }

        public DateTime? SentOnUtc { get; set; }

        public DateTime? DontSendBeforeDateUtc { get; set; }

        public int EmailAccountId { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    public class Order : BaseEntity
    {
    }

    public class ShoppingCartItem : BaseEntity
    {
    }
}

namespace Nop.Core.Domain.Payments
{
    public class PaymentSettings
    {
    }
}

namespace Nop.Core.Domain.Security
{
    public class PermissionRecord : BaseEntity
    {
        public string SystemName { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// Comma-separated host values, such as "shop.example,www.shop.example".
        /// </summary>
        public string Hosts { get; set; }
    }
}

namespace Nop.Core.Domain.Tax
{
    public class TaxSettings
    {
    }
}

namespace Nop.Data
{
    using System.IO;
    using Newtonsoft.Json;
    using Nop.Data.Configuration;

    public enum DataProviderType
    {
        Unknown = 0,
        SqlServer = 1,
        MySql = 2
    }

    /// <summary>
    /// Reads App_Data/dataSettings.json beside the host's binaries; the environment variable
    /// TELROTOR_CONNECTION_STRING, when set, replaces its connection string.
    /// </summary>
    public static class DataSettingsManager
    {
        public static DataConfig LoadSettings()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "App_Data", "dataSettings.json");
            var config = File.Exists(file) ? JsonConvert.DeserializeObject<DataConfig>(File.ReadAllText(file)) : new DataConfig();
            config.ConnectionString = Environment.GetEnvironmentVariable("TELROTOR_CONNECTION_STRING") ?? config.ConnectionString;
            return config;
        }
    }
}

namespace Nop.Data.Configuration
{
    public class DataConfig
    {
        public Nop.Data.DataProviderType DataProvider { get; set; }

        public string ConnectionString { get; set; }
    }
}
