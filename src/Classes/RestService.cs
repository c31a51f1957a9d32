/*
 * Client for the app's web API, with one static HttpClient shared by every call. Each method
 * formats an endpoint URL from GlobalValues, sends JSON built with Json.NET over GET or POST, and
 * deserializes the body on a success status. Most methods return null on other statuses, while
 * LogIn and InsertCommunityMeme return a message string. LogIn stores the returned user in
 * GlobalValues.loggedInUser, which the feed requests post as their body and
 * GetUserActionsFromMemesIdList puts in its URL. Exceptions from the network are not caught here
 * and reach the caller.
 */
using ModernMemeMaker.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ModernMemeMaker.Classes
{
    public static class RestService
    {
        /// <summary>
        /// One instance is reused for every request, so its connections are pooled across calls.
        /// </summary>
        static HttpClient client = new HttpClient();

        public static async Task<string> LogIn(string username, string password)
        {
            // Formatting with an empty string fills any {0} placeholder in the URL template with
            // nothing.
            var uri = new Uri(string.Format(GlobalValues.UserLogInUrl, string.Empty));

            // The credentials are sent together with the device IP address from
            // Helper.GetIpAddress, set through the object initializer.
            var json = JsonConvert.SerializeObject(new Person(username, password)
            {
                IpAddress = Helper.GetIpAddress()
            });

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            // PostAsync throws only on transport errors; HTTP error statuses come back as
            // responses and are checked below.
            var response = await client.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadAsStringAsync();
                // On success the server's copy of the user replaces GlobalValues.loggedInUser,
                // which later requests read.
                GlobalValues.loggedInUser = JsonConvert.DeserializeObject<Person>(result);
                return "Successfully logged in";
            } else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return "Password doesn't match";
            } else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                return "Invalid input";
            }
            return "Unexpected error";
        }

        public static async Task<UserProfileWrapper> GetUserProfile(int id)
        {
            // The id fills placeholder {0}, and GetAsync takes the formatted string as a URI
            // directly.
            var uri = string.Format(GlobalValues.GetUserProfileUrl, id);

            var response = await client.GetAsync(uri);
            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<UserProfileWrapper>(jsonResponse);
            }

            return null;
        }

        /// <summary>
        /// Posts the meme as JSON and returns a status message rather than a meme.
        /// </summary>
        public static async Task<string> InsertCommunityMeme(CommunityMeme meme)
        {
            var uri = new Uri(string.Format(GlobalValues.InsertCommunityMemeUrl, string.Empty));

            var json = JsonConvert.SerializeObject(meme);

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadAsStringAsync();
                meme = JsonConvert.DeserializeObject<CommunityMeme>(result);
                return "Meme uploaded";
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                return "Invalid input";
            }
            return "Unexpected error";
        }

        public static async Task<CommunityMeme> GetCommunityMeme(int id)
        {
            var uri = string.Format(GlobalValues.GetCommunityMemeUrlById, id);

            var response = await client.GetAsync(uri);
            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<CommunityMeme>(jsonResponse);
            }

            return null;
        }

        public static async Task<List<CommunityMeme>> GetPendingCommunityMemes()
        {
            // The key string is inserted into the URL template's {0} placeholder.
            var uri = string.Format(GlobalValues.GetPendingCommunityMemesUrl, "PENDING_MEMES_KEY");

            var response = await client.GetAsync(uri);
            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<List<CommunityMeme>>(jsonResponse);
            }

            return null;
        }

        public static async Task<List<CommunityMeme>> GetHotCommunityMemes(int page, int amount)
        {
            // Page and amount fill placeholders {0} and {1}. The logged-in user is posted as the
            // body, and a null user serializes as the JSON literal null.
            var uri = new Uri(string.Format(GlobalValues.GetHotCommunityMemesUrl, page, amount));

            var json = JsonConvert.SerializeObject(GlobalValues.loggedInUser);

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<List<CommunityMeme>>(jsonResponse);
            }

            return null;
        }

        public static async Task<List<CommunityMeme>> GetNewCommunityMemes(int page, int amount)
        {
            // Same request shape as GetHotCommunityMemes, sent to the new-memes endpoint.
            var uri = new Uri(string.Format(GlobalValues.GetNewCommunityMemesUrl, page, amount));

            var json = JsonConvert.SerializeObject(GlobalValues.loggedInUser);

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<List<CommunityMeme>>(jsonResponse);
            }

            return null;
        }

        public static async Task<List<CommunityMeme>> GetBestOfCommunityMemes(int page, int amount)
        {
            // Same request shape as GetHotCommunityMemes, sent to the best-of endpoint.
            var uri = new Uri(string.Format(GlobalValues.GetBestOfCommunityMemesUrl, page, amount));

            var json = JsonConvert.SerializeObject(GlobalValues.loggedInUser);

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<List<CommunityMeme>>(jsonResponse);
            }

            return null;
        }

        public static async Task Visualize(int id)
        {
            // Without a connection the request is skipped silently, and the response is never
            // inspected, so failures are not reported either.
            if (!Helper.IsConnected()) return;
            var uri = string.Format(GlobalValues.VisualizeCommunityMemeUrl, id);

            var response = await client.GetAsync(uri);
        }

        public static async Task<CommunityMeme> Upvote(CommunityMeme communityMeme, Person p)
        {
            // The meme's Id selects the endpoint and the voter is posted as JSON; the updated meme
            // comes back on success, and null otherwise.
            var uri = new Uri(string.Format(GlobalValues.UpvoteCommunityMemeUrl, communityMeme.Id));

            var json = JsonConvert.SerializeObject(p);

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<CommunityMeme>(jsonResponse);
            }

            return null;
        }

        public static async Task<CommunityMeme> Downvote(CommunityMeme communityMeme, Person p)
        {
            // Mirrors Upvote, using the downvote endpoint.
            var uri = new Uri(string.Format(GlobalValues.DownvoteCommunityMemeUrl, communityMeme.Id));

            var json = JsonConvert.SerializeObject(p);

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<CommunityMeme>(jsonResponse);
            }

            return null;
        }

        public static async Task<List<UserAction>> GetUserActionsFromMemesIdList(List<int> memesIdList)
        {
            // With nobody logged in, an empty list is returned without a request. Callers can tell
            // this apart from a failed request, which returns null.
            if (GlobalValues.loggedInUser == null) return new List<UserAction>();
            var uri = new Uri(string.Format(GlobalValues.GetUserActionsFromMemesIdListUrl, GlobalValues.loggedInUser.Id));

            // The meme ids are posted as a JSON array, for example [3,7,12], and the user's id
            // goes into the URL.
            var json = JsonConvert.SerializeObject(memesIdList);

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<List<UserAction>>(jsonResponse);
            }

            return null;
        }


        public static async Task<List<KeyValuePair<int, string>>> GetTop10Users()
        {
            var uri = string.Format(GlobalValues.GetTop10UsersUrl, string.Empty);
            
            var response = await client.GetAsync(uri);
            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = await response.Content.ReadAsStringAsync();
                // Each pair is read from a Key/Value JSON object, and Top10UsersAdapter shows the
                // Value as the username.
                return JsonConvert.DeserializeObject<List<KeyValuePair<int, string>>>(jsonResponse);
            }

            return null;
        }
    }
}
