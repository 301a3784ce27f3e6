/*
 * Holds per-build settings as a Unity asset made from the Create menu: the target environment and
 * four strings. Each value is edited in the Inspector through a serialized backing field and is
 * read-only to other code.
 */
using UnityEngine;

namespace AWS.Core
{
    [CreateAssetMenu(menuName = "Spark AWS/Build Config", fileName = "BuildConfig")]
    public class AwsBuildConfig : ScriptableObject
    {
        public enum EnvironmentConstraint 
        {
            Development,
            Production,
        }

        [field: SerializeField]
        public EnvironmentConstraint Environment { get; private set; }
        [field: SerializeField]
        public string IdentityPoolId { get; private set; }
        [field: SerializeField]
        public string UserPoolId { get; private set; }
        [field: SerializeField]
        public string AppClientId { get; private set; }
        [field: SerializeField]
        public string BucketNameKey { get; private set; }
    }
}
