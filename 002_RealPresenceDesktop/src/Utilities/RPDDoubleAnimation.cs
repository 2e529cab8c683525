/*
 * A DoubleAnimation that carries an extra argument dictionary through cloning.
 */
using System.Collections.Generic;

namespace RealPresenceDesktop.Utilities
{
    public class RPDDoubleAnimation : System.Windows.Media.Animation.DoubleAnimation
    {
        private Dictionary<string, object> _args;
        public Dictionary<string, object> Args
        {
            get { return _args; }
            set { _args = value; }
        }

        /// <summary>
        /// Args is a plain property that Freezable cloning does not copy, so it is set here; clones
        /// share the same dictionary reference.
        /// </summary>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            RPDDoubleAnimation animation = new RPDDoubleAnimation();
            animation.Args = Args;
            return animation;
        }

    }
}
