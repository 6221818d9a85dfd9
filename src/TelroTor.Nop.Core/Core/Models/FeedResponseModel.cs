/*
 * A feed reply: a success flag and a list of update entries, each with title, description, URL and
 * display order.
 */
namespace TelroTor.Nop.Core.Models;
using System.Collections.Generic;

public class FeedResponseModel
{

    public class UpdateModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public int DisplayOrder { get; set; }
    }

    public bool Success { get; set; }

    public IList<UpdateModel> Updates { get; set; }
}
