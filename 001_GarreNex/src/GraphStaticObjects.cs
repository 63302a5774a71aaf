/*
 * Looks up, through Microsoft Graph, a group, its root SharePoint site and a list named in the
 * settings, and keeps them in static fields that the rest of the program reads through the three
 * getters. setGraphStaticID must finish first. It fetches a token, then makes the three requests
 * in order because each needs an id from the one before. Failure at any step is logged and returns
 * false, leaving CanAccessGraph unchanged.
 */
using GarreNex.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace GarreNex
{
    public static class GraphStaticObjects
    {
        static GraphGroup _sGraphGroup;
        static GraphSite _sGraphSite;
        static GraphList _sGraphList;
        
        static string _token;
        
        public static async Task<bool> setGraphStaticID(AppSettings Settings)
        {
            // The token is kept in a static field and reused by every later request in this class.
            _token = await GraphAPIHelper.getTokenForGraphAsync();
            if (Settings.ShowRegistration)
            {
                _sGraphGroup = await GraphAPIHelper.MakeGetRequestAsync<GraphGroup>(_token, String.Format("groups?$filter=displayName eq '{0}'", escapeODataString(Settings.siteName)));
                if (_sGraphGroup == null || _sGraphGroup.value == null || _sGraphGroup.value?.Count == 0)
                {
                    LoggingManager.log.Error("No " + Settings.siteName + " Group");
                    return false;
                }
                // When several groups share the display name, the first one returned is used.
                string groupID = _sGraphGroup.value[0].id;
                
                _sGraphSite = await GraphAPIHelper.MakeGetRequestAsync<GraphSite>(_token, String.Format("groups/{0}/sites/root", groupID));
                if (_sGraphSite == null)
                {
                    LoggingManager.log.Error("No root site of " + Settings.siteName + " Group");
                    return false;
                }
                string siteId = _sGraphSite.id;
            
                _sGraphList = await GraphAPIHelper.MakeGetRequestAsync<GraphList>(_token, String.Format("groups/{0}/sites/{1}/lists?$filter=displayName eq '{2}'", groupID, siteId, escapeODataString(Settings.listName)));
                if (_sGraphList == null || _sGraphList.value == null || _sGraphList.value?.Count == 0)
                {
                    LoggingManager.log.Error("No " + Settings.listName + " List");
                    return false;
                }
            }
            else
            {
                // With registration hidden no request is made, but empty objects are stored so the
                // getters still return non-null values; their contents stay at defaults.
                _sGraphGroup = new GraphGroup();
                _sGraphList = new GraphList();
                _sGraphSite = new GraphSite();
            }

            // Reached only when every lookup succeeded or was skipped.
            Switcher.pageSwitcher.CanAccessGraph = true;
            return true;
        }

        /// <summary>
        /// Doubles single quotes so the name stays inside the quoted OData literal; for example,
        /// it's becomes it''s. Null is returned unchanged.
        /// </summary>
        static string escapeODataString(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Collects every group by following nextLink pages until none is returned, then logs the
        /// display names sorted by name. An empty first page throws CustomException.
        /// </summary>
        static async void listAllAdGroup()
        {
            List<RootValue> gg = new List<RootValue>();
            GraphGroup g = await GraphAPIHelper.MakeGetRequestAsync<GraphGroup>(_token, String.Format("groups"));
            if (g == null || g.value == null || g.value?.Count == 0)
            {
                throw new CustomException("No Group in Azure Directory.");
            }
            LoggingManager.log.Debug("group page 1, count = " + g.value.Count);
            int pageI = 1;
            gg.AddRange(g.value);
            string nextLink = g.nextLink;
            while (nextLink != null)
            {
                GraphGroup gg2 = await GraphAPIHelper.MakeGetRequestAsync<GraphGroup>(_token, nextLink, true);
                gg.AddRange(gg2.value);
                LoggingManager.log.Debug(string.Format("group page {0}, count = ", ++pageI) + gg2.value.Count);
                nextLink = gg2.nextLink;
            }
            foreach(RootValue x in gg.OrderBy(i => i.displayName))
            {
                LoggingManager.log.Debug("Group display name = " + x.displayName);
            }
        }
        
        public static GraphGroup SGraphGroup
        {
            get { return _sGraphGroup; }
        }
        public static GraphSite SGraphSite
        {
            get { return _sGraphSite; }
        }
        public static GraphList SGraphList
        {
            get { return _sGraphList; }
        }
    }
}
