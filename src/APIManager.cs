/*
 * Fetches a JSON status document over HTTP and reports online or offline to ElementManager. The
 * URL comes from the CYRIBEX_STATUS_URL environment variable when it is set, and any failure ends
 * in the offline state.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System;

namespace CyriBex
{
    class APIManager
    {
        public APIManager()
        {

        }

        /// <summary>
        /// async void, so any failure, such as an unreachable server or bad JSON, is caught here
        /// and shown as offline.
        /// </summary>
        public async static void GetServerStatus(ElementManager EManager)
        {
            try
            {
                using HttpClient httpClient = new();

                string requestUri = Environment.GetEnvironmentVariable("CYRIBEX_STATUS_URL") ?? "https://status.game.example";

                using HttpResponseMessage response = await httpClient.GetAsync(requestUri);

                using HttpContent content = response.Content;

                string responseData = await content.ReadAsStringAsync();
                if (responseData != null)
                {
                    // A JSON null body yields a null status, whose field access then throws and
                    // lands in the catch.
                    OnlineStatus status = JsonConvert.DeserializeObject<OnlineStatus>(responseData);
                    // Only the exact string "true" counts as online, so "True" or a missing field
                    // gives offline.
                    bool IsOnline = status.online == "true";
                    EManager.SetOnlineStatus(IsOnline);
                }
                else
                {
                    EManager.SetOnlineStatus(false);
                }
            }
            catch (Exception)
            {
                EManager.SetOnlineStatus(false);
            }
        }
    }
}
