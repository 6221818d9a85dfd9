/*
 * Registers the localization reader and the managed license service, then sets up DotEntity on
 * nopCommerce's own database. The data settings choose the SQL Server or MySQL provider, and the
 * other providers leave DotEntity uninitialized. Last, certain nopCommerce entity properties are
 * excluded from DotEntity's column mapping.
 */
using DotEntity;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Configuration;
using TelroTor.Nop.Core;
using TelroTor.Nop.Core.Controllers;
using TelroTor.Nop.Core.Services;

namespace TelroTor.Nop
{
    public class NopStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<ILocalizationReaderService, LocalizationReaderService>();
          


            services.AddScoped<IManagedLicenseService, ManagedLicenseService>();
            var nopConfiguration = DataSettingsManager.LoadSettings();
            if (nopConfiguration.DataProvider == DataProviderType.SqlServer)
            {
                // The spaced "Trust Server Certificate" keyword in the nopCommerce connection
                // string is rewritten to "TrustServerCertificate" before the string reaches
                // DotEntity's SQL Server provider.
                DotEntityDb.Initialize(nopConfiguration.ConnectionString.Replace("Trust Server Certificate", "TrustServerCertificate"),

                    new DotEntity.SqlServer.SqlServerDatabaseProvider(),

                    DotEntity.Enumerations.SelectQueryMode.JoinedQuery);
            }
            else if (nopConfiguration.DataProvider == DataProviderType.MySql)
            {
                DotEntityDb.Initialize(nopConfiguration.ConnectionString,
                      new DotEntity.MySql.MySqlDatabaseProvider(), DotEntity.Enumerations.SelectQueryMode.JoinedQuery);
            }
            


            // These Order, ShoppingCartItem and Product properties are ignored so that DotEntity
            // does not treat them as table columns when it reads or writes these entities.
            DotEntityDb.IgnoreColumns<Order>("OrderStatus", "PaymentStatus", "ShippingStatus", "CustomerTaxDisplayType");
            DotEntityDb.IgnoreColumns<ShoppingCartItem>("ShoppingCartType");
            DotEntityDb.IgnoreColumns<Product>("ProductType", "BackorderMode", "DownloadActivationType", "GiftCardType"
                , "LowStockActivity", "ManageInventoryMethod", "RecurringCyclePeriod", "RentalPricePeriod"
                );


        }

        public void Configure(IApplicationBuilder application)
        {
        }

        /// <summary>
        /// Like the other startup, this one uses int.MaxValue to come after startups with lower
        /// Order values.
        /// </summary>
        public int Order { get; } = int.MaxValue;
    }
}
