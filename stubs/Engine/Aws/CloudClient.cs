// Part of the stand-ins for the AWS client packages that no registry here serves (Lambda, Cognito
// Identity, Cognito Identity Provider, Cognito Authentication): posts to the cloud stand-in at the
// standard setting AWS_ENDPOINT_URL and throws its errors as AmazonServiceException.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Amazon.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AwsStandIn
{
	internal static class CloudClient
	{
		private static readonly HttpClient Http = new HttpClient();

		/// <summary>
		/// Sends a JSON body to the path, or to "/" with the X-Amz-Target header when target is set,
		/// and returns the answer's body and its X-Amz-Function-Error header, if any.
		/// </summary>
		public static async Task<(string Body, string FunctionError)> PostAsync(string path, string json, string target = null)
		{
			string endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL")
				?? throw new InvalidOperationException("AWS_ENDPOINT_URL is not set; it points the AWS clients at the cloud stand-in.");
			var request = new HttpRequestMessage(HttpMethod.Post, endpoint.TrimEnd('/') + path)
			{
				Content = new StringContent(json, Encoding.UTF8, "application/json")
			};
			if (target != null)
				request.Headers.Add("X-Amz-Target", target);

			HttpResponseMessage response = await Http.SendAsync(request).ConfigureAwait(false);
			string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			if (!response.IsSuccessStatusCode)
			{
				JObject error = JObject.Parse(body);
				throw new AmazonServiceException((string)error["message"], ErrorType.Sender, (string)error["__type"], null, response.StatusCode);
			}
			return (body, response.Headers.TryGetValues("X-Amz-Function-Error", out var errors) ? errors.First() : null);
		}

		public static async Task<T> CallAsync<T>(string target, object request) where T : AmazonWebServiceResponse
		{
			(string body, _) = await PostAsync("/", JsonConvert.SerializeObject(request), target).ConfigureAwait(false);
			var response = JsonConvert.DeserializeObject<T>(body);
			response.HttpStatusCode = HttpStatusCode.OK;
			return response;
		}
	}
}
