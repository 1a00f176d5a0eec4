namespace Telneria.Droid.BuildInfo
{
    /// <summary>
    /// Build-wide constants shared by the Android project; both values are fixed at compile time.
    /// </summary>
    public class BuildVariables
    {

        /// <summary>
        /// The minimum orientation needed to take a picture
        /// </summary>
        public const short TAKE_PICTURE_MIN_ROTATION_REQUIRED = 2;

        public const int MAX_HISTORY_CYCLE_LENGTH = 10; // dalla API 12/02/2019
    }
}
