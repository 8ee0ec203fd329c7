// Stand-in for the ad service (not rebuilt): answers the campaign list, banner and report requests
// from the campaigns it is given; a finished or unknown campaign's banner is 404. It records the
// campaign-list requests and the reports; while Down, it answers 503 to everything.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;

namespace Servers
{
    public class AdServer : LoopbackServer
    {
        public class Campaign
        {
            public string Id;
            public int? Priority;
            public int? MaxExposures;
            public bool Finished;
            public string Type = "text";
            public string Href = "http://example.org/";
            public string Title;
            public string Text;
            public string Image;
            public int Timeout;
        }

        public readonly List<Campaign> Campaigns = new List<Campaign>();
        public readonly List<NameValueCollection> CampaignRequests = new List<NameValueCollection>();
        public readonly List<NameValueCollection> Reports = new List<NameValueCollection>();
        public bool Down;

        /// <summary>
        /// One campaign a line: "id priority max_exposures title [finished]", "-" for no value.
        /// </summary>
        public void Load(string file)
        {
            foreach (var line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0))
            {
                var f = line.Split(' ');
                Campaigns.Add(new Campaign
                {
                    Id = f[0],
                    Priority = f[1] == "-" ? (int?)null : int.Parse(f[1]),
                    MaxExposures = f[2] == "-" ? (int?)null : int.Parse(f[2]),
                    Title = f[3],
                    Finished = f.Length > 4 && f[4] == "finished"
                });
            }
        }

        static string X(string s)
        {
            return SecurityElement.Escape(s);
        }

        protected override void Handle(HttpListenerContext context)
        {
            if (Down)
            {
                Reply(context, 503);
                return;
            }
            var query = context.Request.QueryString;
            switch (context.Request.Url.AbsolutePath)
            {
                case "/campaigns":
                    lock (CampaignRequests) CampaignRequests.Add(query);
                    Campaign[] all;
                    lock (Campaigns) all = Campaigns.ToArray();
                    Reply(context, 200, "<ads><campaigns>" + string.Concat(all.Select(c =>
                        "<campaign id=\"" + X(c.Id) + "\">"
                        + (c.Priority.HasValue ? "<priority>" + c.Priority + "</priority>" : "")
                        + (c.MaxExposures.HasValue ? "<max_exposures>" + c.MaxExposures + "</max_exposures>" : "")
                        + "</campaign>"))
                        + "</campaigns><hosts><host type=\"banner\">" + BaseUrl + "</host><host type=\"report\">" + BaseUrl + "</host></hosts></ads>");
                    return;
                case "/banner":
                    Campaign campaign;
                    lock (Campaigns) campaign = Campaigns.FirstOrDefault(c => c.Id == query["campaign_id"]);
                    if (campaign == null || campaign.Finished)
                    {
                        Reply(context, 404);
                        return;
                    }
                    Reply(context, 200, "<banner type=\"" + X(campaign.Type) + "\" timeout=\"" + campaign.Timeout + "\"><href>" + X(campaign.Href)
                        + "</href><title>" + X(campaign.Title) + "</title><text>" + X(campaign.Text) + "</text>"
                        + (campaign.Image != null ? "<image>" + X(campaign.Image) + "</image>" : "") + "</banner>");
                    return;
                case "/report":
                    lock (Reports) Reports.Add(query);
                    Reply(context, 200);
                    return;
            }
            Reply(context, 404);
        }
    }
}
