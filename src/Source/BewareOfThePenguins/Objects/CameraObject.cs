/*
 * A perspective camera that follows a model. The constructor keeps the field of view in radians
 * and the aspect ratio, so GetCustomProjection can rebuild the projection with other clip planes.
 * Update must run each frame to move the view to the model.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Beware_of_the_Penguins
{
	public class CameraObject
	{
		public Matrix View;
		public Matrix Projection;

		public Vector3 Position;
		public Vector3 LookAt;
		public Vector3 LookAtOffset;

		private readonly float _fieldOfView;
		private readonly float _aspectRatio;

		public CameraObject( Viewport viewport, float fieldOfView, float nearPlane, float farPlane )
		{
			_fieldOfView = MathHelper.ToRadians( fieldOfView );
			_aspectRatio = viewport.AspectRatio;
			Projection = GetCustomProjection( nearPlane, farPlane );
			View = Matrix.Identity;
		}

		public Matrix GetCustomProjection( float nearPlane, float farPlane )
		{
			return Matrix.CreatePerspectiveFieldOfView( _fieldOfView, _aspectRatio, nearPlane, farPlane );
		}

		public void Update( GameTime gameTime, ModelObject modelObject )
		{
			Position = modelObject.Translation;
			// The camera targets its own position minus the model's Forward vector, shifted by
			// LookAtOffset, and uses the model's Up vector as its up direction.
			LookAt = Position - modelObject.Forward + LookAtOffset;
			View = Matrix.CreateLookAt( Position, LookAt, modelObject.Up );
		}
	}
}
