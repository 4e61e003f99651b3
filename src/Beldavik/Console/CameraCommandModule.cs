namespace Beldavik.Console
{
    public class CameraCommandModule : LuaCommandModule
    {
        private const float DEFAULT_VIEW_DISTANCE = 475f;
        private const float MIN_VIEW_DISTANCE = 150f;
        private const float MAX_VIEW_DISTANCE = 800f;

        /// <summary>
        /// Initializes new instance of the <see cref="CameraCommandModule"/> class.
        /// </summary>
        public CameraCommandModule()
        {
        }

        /// <summary>
        /// Gets name of the module.
        /// </summary>
        public override string Name
        {
            get { return "camera"; }
        }

        /// <summary>
        /// Sets a new view distance value for the camera.
        /// </summary>
        [LuaCommand("Sets camera view distance.")]
        public void setViewDistance(float distance)
        {
            // Every stored value stays within 150 to 800.
            distance = UnityEngine.Mathf.Clamp(distance, MIN_VIEW_DISTANCE, MAX_VIEW_DISTANCE);
            Saving.SaveSystem.GlobalState.Set("ViewDistance", distance);

            // Controllers on inactive objects are not found.
            ViewDistanceController[] viewDistControllers = UnityEngine.Object.FindObjectsOfType<ViewDistanceController>();
            foreach (ViewDistanceController viewDistController in viewDistControllers)
            {
                viewDistController.RefreshViewDistance();
            }
        }

        /// <summary>
        /// Increases view distance value for the camera.
        /// </summary>
        [LuaCommand("Increases camera view distance.")]
        public void increaseViewDistance(float amount)
        {
            // Uses 475 when no distance has been saved yet.
            float currentDistance = Saving.SaveSystem.GlobalState.Get("ViewDistance", DEFAULT_VIEW_DISTANCE);
            // A negative amount counts as zero, so this never lowers the distance. The sum is
            // still clamped: 750 plus 100 is stored as 800.
            setViewDistance(currentDistance + UnityEngine.Mathf.Max(amount, 0));
        }

        /// <summary>
        /// Decreases view distance value for the camera.
        /// </summary>
        [LuaCommand("Decreases camera view distance.")]
        public void decreaseViewDistance(float amount)
        {
            float currentDistance = Saving.SaveSystem.GlobalState.Get("ViewDistance", DEFAULT_VIEW_DISTANCE);
            // A negative amount counts as zero, so this never raises the distance. For example,
            // 200 minus 100 is stored as 150.
            setViewDistance(currentDistance - UnityEngine.Mathf.Max(amount, 0));
        }
    }
}
