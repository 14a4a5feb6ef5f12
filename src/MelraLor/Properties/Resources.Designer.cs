namespace MelraLor.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx: the window's icon and the logo.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("MelraLor.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Icon cb
        {
            get
            {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("cb");
            }
        }

        internal static global::System.Drawing.Bitmap eltaTo_logo
        {
            get
            {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("eltaTo_logo");
            }
        }
    }
}
