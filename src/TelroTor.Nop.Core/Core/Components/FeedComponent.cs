/*
 * Renders a feed widget from JSON fetched over HTTP, fetching at most once an hour and otherwise
 * reading the last response kept in settings. Invoke reads the stored timestamp. When a refresh is
 * due, it calls SendProxyRequest and writes the content and timestamp back; otherwise it reads the
 * stored content. Either way, the text is deserialized into FeedResponseModel, and the embedded
 * Core/Feed view is rendered only when that model reports success.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Configuration;
using TelroTor.Nop.Core.Models;
using Newtonsoft.Json;
using System;
using TelroTor.Nop.Core.Constants;
using System.Text;
using System.Net;
using System.Collections.Specialized;

namespace TelroTor.Nop.Core.Components
{
    [ViewComponent(Name = "SwissKnifeFeedComponent")]
    public class FeedComponent : SwissViewBaseComponent
    {
        /// <summary>
        /// Setting keys used by both branches of Invoke; the refresh branch writes content and
        /// timestamp together.
        /// </summary>
        private const string FeedContentKey = "ROASTED_FEED_CONTENT";
        private const string FeedLastUpdatedKey = "ROASTED_FEED_LAST_UPDATED";

        private readonly ISettingService _settingService;

        public FeedComponent(ISettingService settingService)
        {
            this._settingService = settingService;
        }

        /// <summary>
        /// Returns the response body decoded as UTF-8, or an empty string if the request throws;
        /// non-GET methods send the parameters as form values.
        /// </summary>
        private string SendProxyRequest(string url, string method, NameValueCollection parameters)
        {
            using (var client = new WebClient())
            {
                try
                {
                    byte[] response;
                    if (method == "GET")
                    {
                        response = client.DownloadData(url);
                    }
                    else
                    {
                        response = client.UploadValues(url, method, parameters);
                    }
                    return Encoding.UTF8.GetString(response);
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public new IViewComponentResult Invoke(string widgetZone, object additionalData)
        {
            DateTime? lastUpdated = this._settingService.GetSettingByKeyAsync<DateTime?>(FeedLastUpdatedKey).Result;
            var now = DateTime.UtcNow;
            string responseString;
            // A refresh is due when nothing is stored or at least an hour has passed: stored 10:00
            // UTC and now 11:00 gives 1.0 hours, so it fetches, while at 10:59 it reads settings.
            if (!lastUpdated.HasValue || (now.Subtract(lastUpdated.Value).TotalHours >= 1))
            {
                responseString = this.SendProxyRequest(CoreConstants.FeedUrl, "GET", null);
                lastUpdated = now;
                // The fetched text is stored even when empty, and the timestamp still moves
                // forward, so that same result is reused for the next hour.
                this._settingService.SetSettingAsync(FeedContentKey, responseString).Wait();
                this._settingService.SetSettingAsync(FeedLastUpdatedKey, lastUpdated).Wait();
            }
            else
            {
                responseString = this._settingService.GetSettingByKeyAsync<string>(FeedContentKey).Result;
            }

            var response = JsonConvert.DeserializeObject<FeedResponseModel>(responseString);

            // An empty stored string deserializes to null, so in that case nothing is rendered.
            if (response == null || !response.Success)
            {
                return this.EmptyResult();
            }

            return this.EmbeddedCoreView("Core/Feed", response);
        }
    }
}
