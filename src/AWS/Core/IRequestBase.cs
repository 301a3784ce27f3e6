/*
 * Request structs implement this to name the backend handler they are meant for, through
 * LambdaFunction.
 */
namespace AWS.Core
{
    public interface IRequestBase
    {
        string LambdaFunction { get; }
    }
}
