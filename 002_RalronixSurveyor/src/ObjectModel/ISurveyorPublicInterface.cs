using System;
using System.Runtime.InteropServices;

namespace Ralronix.Surveyor.ObjectModel
{
    /// <summary>
    /// The entry point exposed to COM clients. As a dual interface, members must keep their order,
    /// and new ones go at the end so that compiled clients keep working.
    /// </summary>
    [ComVisibleAttribute( true )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    [Guid( "D9AFFF40-4A46-4226-8E4D-61C519A6BB7B" )]
    public interface ISurveyorPublicInterface
    {
        /// <summary>
        /// Gets a value indicating if the client is connected to the server
        /// </summary>
        bool Connected { get; }
        /// <summary>
        /// Gets an instance of the IEnvironment object
        /// </summary>
        IEnvironment Environment { get; }
        /// <summary>
        /// Connects the client to Surveyor server
        /// </summary>
        /// <param name="key">A key that verifies the client has access to server</param>
        void Connect( string key );

        /// <summary>
        /// Disconnects the client from the Surveyor server
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Takes the address as a plain string so that scripting clients can pass it directly.
        /// </summary>
        void Initialize( string uri );

        ///<summary>
        /// When called, opens a simple Windows form on the remote server monitor that shows coordinates for 
        /// the specified frame at its most recent position. The form, when left open, automatically updates 
        /// its position when the frame moves. This is especially useful when Auto Point capture is used.
        /// <para>
        /// The items on the form accept drag-drops of coordinate and transform items copied from other 
        /// applications such as Ralronix Modelmaker.
        /// </para>
        ///</summary>
        ///<param name="frameName">Name of the frame whose coordinates are to be show on the form.</param>
        ///<param name="locationX">Position of the form on the display.</param>
        ///<param name="locationY">Position of the form on the display.</param>
        ///<param name="width">Width of the form.</param>
        ///<param name="height">Height of the form</param>
        void OpenSimpleFrameStatusForm( string frameName, int locationX, int locationY, int width, int height );

        ///<summary>
        /// When called closes the form for the specified frame name that is being 
        /// displayed on the Surveyor server monitor.
        ///</summary>
        ///<param name="frameName">The name of the frame whose form is to be closed.</param>
        void CloseSimpleFrameStatusForm( string frameName );

        ///<summary>
        /// When called, indicates on the Surveyor server that a point has been captured 
        /// for the specified frame name on its coordinate display form.
        ///</summary>
        ///<param name="frameName">The name of the frame whose form is to receive the indication.</param>
        void IndicatePointCapturedForFrameOnForm( string frameName );

        /// <summary>
        /// Takes no frame name, unlike CloseSimpleFrameStatusForm.
        /// </summary>
        void CloseAllSimpleFrameStatusForms();
    }
}
