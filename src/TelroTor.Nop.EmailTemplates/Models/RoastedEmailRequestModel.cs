/*
 * Search request whose constructor sets page 1 and an Int32.MaxValue page size, so one page can
 * return every row.
 */
using Nop.Web.Framework.Models;
using System;
namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Models
{
    public record RoastedEmailRequestModel : BaseSearchModel
    {
        public RoastedEmailRequestModel()
        {
            Page = 1;
            PageSize = Int32.MaxValue;
        }
        /// <summary>
        /// Get-only, so only the constructor assigns it.
        /// </summary>
        public int Page
        {
            get;
        }
        public int PageSize
        {
            get;
        }
    }
}
