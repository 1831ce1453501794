/*
 * Base for dialogs that edit an object's security: a subclass builds the AccessControlEditor, and
 * Open shows it after routing its elevation requests to the subclass handler.
 */
using Print3dViewModel;

namespace CommonUI
{
    public abstract class ObjectSecurityEditorBase
    {
        protected ObjectSecurityEditorBase(IView ownerView)
        {
            OwnerView = ownerView;
        }
        
        protected IView OwnerView { get; }

        /// <summary>
        /// Called on every Open, which subscribes to ElevationRequested, so each call should return
        /// a new editor.
        /// </summary>
        protected abstract AccessControlEditor CreateAccessControlEditor();

        public void Open()
        {
            var dialog = CreateAccessControlEditor();
            dialog.ElevationRequested += OnElevationRequested;
            dialog.Show(OwnerView);
        }

        /// <summary>
        /// Same as Open, but starts on the given page.
        /// </summary>
        protected void Open(int activePage)
        {
            var dialog = CreateAccessControlEditor();
            dialog.ElevationRequested += OnElevationRequested;
            dialog.Show(OwnerView, activePage);
        }

        protected abstract void OnElevationRequested(object sender, ElevationRequestedEventArgs e);

        public event System.EventHandler<ElevationRequestedEventArgs> ElevationRequested;

        protected void RaiseElevationRequested(ElevationRequestedEventArgs e)
        {
            ElevationRequested(this, e);
        }
    }
}
