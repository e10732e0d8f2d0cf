using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Obratec.SimpleGraphics3D
{
	public class ObjectPicker
    {
        #region PRIVATE MEMBERS
        private Camera _viewCamera;

		private ObjectManager _objManager = null;
        #endregion
        #region PUBLIC MEMBERS
        public ObjectPicker(ObjectManager objManager)
        {
			_objManager = objManager;
        }

        public Camera ViewCamera
        {
            get { return _viewCamera; }
            set { _viewCamera = value; }
        }

        public void PickObjectFromPosition(Point point, Camera viewCamera)
        {
            
            // This is unproject rewritten specifically for this viewer then picks the
            // object that is hit with ray

            Vector3 rayPosition = new Vector3();
			Vector3 rayDirection = new Vector3();
			

			// The parameter order here is the reverse of the arguments passed, so rayDirection
			// gets the origin and rayPosition the direction; Intersect's parameter order reverses
			// them back.
			viewCamera.UnProjectCoordinates(point, ref rayDirection, ref rayPosition);

            // Test each mesh for the intersection with the ray
			ViewableObject intersectObject = Intersect(rayDirection, rayPosition );
			// If an intesection object is returned toggle the selection
			if( intersectObject != null)
			{
				if( intersectObject.Selected )
					_objManager.DeSelectObjects( new IViewObject[]{ intersectObject } );
				else
					_objManager.SelectObjects(new IViewObject[]{ intersectObject });
			}
        }

        /// <summary>
        /// Keeps the highest positive score; on a tie the first object in the manager wins.
        /// </summary>
        public virtual ViewableObject Intersect(Vector3 rayPosition, Vector3 rayDirection)
        {
			// This function is called to pick object with ray

            ViewableObject best = null;
			int bestVal = -1;

			for( int i=0; i < _objManager.Count; i++)
			{
                // An object that is not a ViewableObject becomes null and throws here.
                ViewableObject current = _objManager[i] as ViewableObject;
				int nVal = current.Intersect( rayPosition, rayDirection );
				if(nVal > 0 && nVal > bestVal)
				{
					bestVal = nVal;
					best = current;
				}
			}
            return best;
        }

        #endregion
        public	void Dispose()
        {
        }
    }
}
