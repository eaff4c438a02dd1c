namespace DapSyncAnalyzer.Properties
{
    /// <summary>
    /// Strongly-typed access to Resources.resx (the bitmaps of the up/down buttons).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("DapSyncAnalyzer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap down
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("down"); }
        }

        internal static global::System.Drawing.Bitmap up
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("up"); }
        }
    }
}
