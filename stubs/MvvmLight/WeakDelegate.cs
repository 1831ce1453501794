// Stand-in for GalaSoft.MvvmLight (MvvmLightLibs, which NuGet does not serve): a small replacement written from its callers.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace GalaSoft.MvvmLight.Command
{
    /// <summary>
    /// A command's delegate. Unless the target is to be kept alive, the object whose method it calls is held weakly, so a
    /// command kept by a long-lived source does not keep its view model alive; a closure is held by nothing else, so strongly.
    /// </summary>
    internal sealed class WeakDelegate<TDelegate> where TDelegate : Delegate
    {
        private readonly TDelegate _strong;
        private readonly WeakReference _target;
        private readonly MethodInfo _method;

        public WeakDelegate(TDelegate action, bool keepTargetAlive)
        {
            if (keepTargetAlive || action.Target == null || action.Target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
            {
                _strong = action;
            }
            else
            {
                _target = new WeakReference(action.Target);
                _method = action.Method;
            }
        }

        /// <summary>
        /// The delegate, or null when its target has been collected.
        /// </summary>
        public TDelegate Get()
        {
            if (_strong != null)
            {
                return _strong;
            }
            var target = _target.Target;
            return target == null ? null : (TDelegate)Delegate.CreateDelegate(typeof(TDelegate), target, _method);
        }
    }
}
