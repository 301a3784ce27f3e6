using System;
using System.Text;
using Amazon;
using Amazon.Lambda;
using Amazon.Lambda.Model;
using Amazon.Runtime;
using Newtonsoft.Json;
using Cysharp.Threading.Tasks;

namespace AWS.Core
{
    public static class LambdaHelper
    {
        /// <summary>
        /// Every Lambda call made through these helpers goes to this region.
        /// </summary>
        public static readonly RegionEndpoint Region = RegionEndpoint.SAEast1;

        /// <summary>
        /// Sends the whole request object as JSON and waits for the function's reply. A new client
        /// is made on each call using the given credentials, and released when the reply is in.
        /// </summary>
        public static async UniTask<InvokeResponse> SendRequestAsync(this IRequestBase lambdaRequest, AWSCredentials userCredentials) 
        {
            using AmazonLambdaClient lambdaClient = new AmazonLambdaClient(userCredentials, Region);
            InvokeRequest invokeRequest = new InvokeRequest
            {
                FunctionName = lambdaRequest.LambdaFunction,
                Payload = JsonConvert.SerializeObject(lambdaRequest),
                InvocationType = InvocationType.RequestResponse,
            };

            return await lambdaClient.InvokeAsync(invokeRequest).AsUniTask();
        }

        /// <summary>
        /// Reads the reply payload as UTF-8 JSON and turns it into T. Fields that are missing keep
        /// their default values, and a malformed body throws from JsonConvert. A function that
        /// failed (FunctionError set) throws with its error payload.
        /// </summary>
        public static async UniTask<T> SendRequestAsync<T>(this IRequestBase lambdaRequest, AWSCredentials userCredentials)
        {
            InvokeResponse response = await lambdaRequest.SendRequestAsync(userCredentials);
            string payload = Encoding.UTF8.GetString(response.Payload.ToArray());
            if (!string.IsNullOrEmpty(response.FunctionError))
                throw new AmazonServiceException($"{lambdaRequest.LambdaFunction} failed ({response.FunctionError}): {payload}");
            return JsonConvert.DeserializeObject<T>(payload);
        }
    }
}
