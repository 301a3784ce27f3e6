// Stand-in for the AWSSDK.Lambda client: Invoke posts the payload to the cloud stand-in's Lambda
// path and returns the function's JSON answer, with FunctionError set when the function failed.
// Not the AWS SDK.
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Amazon.Lambda.Model;
using Amazon.Runtime;
using AwsStandIn;

namespace Amazon.Lambda
{
	public sealed class InvocationType
	{
		public static readonly InvocationType RequestResponse = new InvocationType();
	}

	public class AmazonLambdaClient : System.IDisposable
	{
		public AmazonLambdaClient(AWSCredentials credentials, RegionEndpoint region)
		{
		}

		public async Task<InvokeResponse> InvokeAsync(InvokeRequest request)
		{
			(string body, string functionError) = await CloudClient.PostAsync($"/2015-03-31/functions/{request.FunctionName}/invocations", request.Payload).ConfigureAwait(false);
			return new InvokeResponse { Payload = new MemoryStream(Encoding.UTF8.GetBytes(body)), FunctionError = functionError };
		}

		public void Dispose()
		{
		}
	}
}

namespace Amazon.Lambda.Model
{
	public class InvokeRequest
	{
		public string FunctionName { get; set; }
		public string Payload { get; set; }
		public InvocationType InvocationType { get; set; }
	}

	public class InvokeResponse : AmazonWebServiceResponse
	{
		public MemoryStream Payload { get; set; }
		public string FunctionError { get; set; }
	}
}
