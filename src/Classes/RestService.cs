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
        static HttpClient client = new HttpClient();

        public static async Task<string> LogIn(string username, string password)
        {
            var uri = new Uri(string.Format("https://community-api.example/api/people/login", string.Empty));

            var json = JsonConvert.SerializeObject(new Person(username, password)
            {
                IpAddress = Helper.GetIpAddress()
            });

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadAsStringAsync();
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
            var uri = string.Format("https://community-api.example/api/people/profile/" + id + "", string.Empty);

            var response = await client.GetAsync(uri);
            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<UserProfileWrapper>(jsonResponse);
            }

            return null;
        }

        public static async Task<string> InsertCommunityMeme(CommunityMeme meme)
        {
            var uri = new Uri(string.Format("https://community-api.example/api/communitymemes/insert", string.Empty));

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
            var uri = string.Format("https://community-api.example/api/communitymemes/get/" + id + "", string.Empty);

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
            var uri = string.Format("https://community-api.example/api/communitymemes/get/pending/" + "PENDING_MEMES_KEY" + "", string.Empty);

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
            var uri = new Uri(string.Format("https://community-api.example/api/communitymemes/hot/" + page + "/" + amount + "", string.Empty));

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
            var uri = new Uri(string.Format("https://community-api.example/api/communitymemes/new/" + page + "/" + amount + "", string.Empty));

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
            var uri = new Uri(string.Format("https://community-api.example/api/communitymemes/best/" + page + "/" + amount + "", string.Empty));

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
            if (!Helper.IsConnected()) return;
            var uri = string.Format("https://community-api.example/api/communitymemes/visualize/" + id + "", string.Empty);

            var response = await client.GetAsync(uri);
        }

        public static async Task<CommunityMeme> Upvote(CommunityMeme communityMeme, Person p)
        {
            var uri = new Uri(string.Format("https://community-api.example/api/communitymemes/upvote/" + communityMeme.Id + "", string.Empty));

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
            var uri = new Uri(string.Format("https://community-api.example/api/communitymemes/downvote/" + communityMeme.Id + "", string.Empty));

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
            if (GlobalValues.loggedInUser == null) return new List<UserAction>();
            var uri = new Uri(string.Format("https://community-api.example/api/useractions/get/fromlist/" + GlobalValues.loggedInUser.Id + "", string.Empty));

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
            var uri = string.Format("https://community-api.example/api/people/top10", string.Empty);
            
            var response = await client.GetAsync(uri);
            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<List<KeyValuePair<int, string>>>(jsonResponse);
            }

            return null;
        }
    }
}
