/*
 * Holds the state of a moving game object: its orientation basis, position, velocity, per-frame
 * thrust and rotation input, and health. It also provides sphere-based collision and ground
 * handling against a HeightMapInfo. Each frame, callers accumulate RotationAmount and
 * ThrustAmount. UpdatePositionAndRotation then turns them into a new basis, velocity, Translation
 * and World, and clears the inputs. UpdateBounds then moves the attached spheres to follow. The
 * terrain methods sample the height at Translation to snap the object to the ground or pull it
 * down. UpdateJump feeds upward thrust that decays over time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SkinnedModel;

namespace Beware_of_the_Penguins
{
	public class ModelObject
	{
		/// <summary>
		/// An extra collision sphere. Offset is in local axes, where X follows Right, Y follows Up
		/// and Z follows -Forward in UpdateBounds. Center is its world position.
		/// </summary>
		public class BoundObject
		{
			public float Radius;
			public Vector3 Center;
			public Vector3 Offset;
		}

		public Matrix World;
		public AnimationPlayer AnimationPlayer;

		public Vector3 SpawnPosition = Vector3.Zero;    
		public Vector3 Forward = Vector3.Forward;
		public Vector3 Translation = Vector3.Zero;
		public Vector3 Right = Vector3.Right;
		public Vector3 Up = Vector3.Up;

		public Vector3 RotationAmount = Vector3.Zero;
		public Vector3 ThrustAmount = Vector3.Zero;    

		/// <summary>
		/// Applied once per UpdatePositionAndRotation call and not scaled by time. At 0.97, each
		/// frame keeps 97% of the velocity.
		/// </summary>
		public float Drag = 0.97f;
		public float Radius = 1;
		public float Mass = 1;   
  
		public Vector3 Velocity = Vector3.Zero;  
		public float RunMultiplier = 1.0f;
		public float Health = 1.0f;
		public float Stamina = 1.0f;
		public float WalkForce = 1.0f;
		public float StrafeForce = 1.0f;
		public float RotationForce = 1.0f;
		public float LookForce = 1.0f;
		public float Gravity = 8.0f;

		public bool Active;
		public TimeSpan ObjectTimer;

		public Vector2 DiffVect;
		public float ScaleHeight;
		public bool DrawOnRadar;

		public bool JumpEnabled;
		public float JumpForce;
		public bool IsJumping;

		public List<BoundObject> Boundingobjects = new List<BoundObject>();
		/// <summary>
		/// GroundOffset + Radius is the resting height of Translation above the terrain. With the
		/// defaults, -1 + 1 puts it exactly on the surface.
		/// </summary>
		public float GroundOffset = -1.0f;

		/// <summary>
		/// A tolerance so that tiny float differences still count as ground contact.
		/// </summary>
		private float _sweetSpot = 0.01f;

		/// <summary>
		/// Compares the raw Translation with the terrain height, without the ground offset.
		/// </summary>
		public bool IsUnderTerrain( GameTime gameTime, HeightMapInfo heightMapInfo )
		{
			var h = heightMapInfo.GetHeight( Translation );

			return Translation.Y < h;
		}

		public bool CheckTerrainCollision( GameTime gameTime, HeightMapInfo heightMapInfo )
		{
			var offset = GroundOffset + Radius;
			var h = heightMapInfo.GetHeight( Translation ) + offset;
			// Anything up to the tolerance above the resting height counts as touching the ground.
			return Translation.Y <= h + _sweetSpot;
		}

		public void ApplyGravity( GameTime gameTime, HeightMapInfo heightMapInfo )
		{
			var offset = GroundOffset + Radius;
			var h = heightMapInfo.GetHeight( Translation );

			JumpEnabled = true;
			// While the object is above the resting height and not jumping, a full Gravity is
			// subtracted each call, not scaled by time. Jumping is also disabled while airborne.
			if ( Translation.Y - offset > h + _sweetSpot && !IsJumping )
			{
				Velocity.Y -= Gravity;
				JumpEnabled = false;
			}

			// Below the resting height and grounded, the object snaps back up onto the surface.
			if ( Translation.Y - offset < h && JumpEnabled )
			{
				Translation.Y = h + offset;
			}
		}

		public void UpdateJump( GameTime gameTime, float decay )
		{
			if ( IsJumping )
			{
				var elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

				// Example: with JumpForce 600, decay 1200 and about 1/60 s per frame, the force
				// drops by 20 each frame. Thrust is therefore added for 30 frames.
				ThrustAmount.Y += JumpForce;
				JumpForce = Math.Max( JumpForce - ( decay * elapsedTime ), 0 );

				if ( JumpForce <= 0 )
				{
					IsJumping = false;
				}
			}
			else
			{
				// Recharges the jump force every frame while not jumping.
				JumpForce = 600;
			}
		}

		/// <summary>
		/// Tests this object's centre sphere against each of the other object's bounding spheres
		/// and stops at the first overlap.
		/// </summary>
		public bool CheckCollisionWithBoundingObject( ModelObject modelObject )
		{
			var hit = false;

			if ( modelObject.Boundingobjects.Count != 0 )
			{
                 foreach (BoundObject t in modelObject.Boundingobjects)
                 {
                     var dist = Vector3.Distance(t.Center, Translation);
                     var minDist = Radius + t.Radius;

                     hit = dist < minDist;
                     if (hit)
                         break;
                 }
			}

			return hit;
		}

		public bool CheckCollision( ModelObject modelObject )
		{
			var hit = false;

			if ( Boundingobjects.Count != 0 )
			{
				hit = CheckCollisionWithBoundingObject( this );
			}
			else
			{
				// Plain sphere-versus-sphere test between the two Translations using their radii.
				var dist = Vector3.Distance( modelObject.Translation, Translation );
				float minDist = Radius + modelObject.Radius;
				hit = dist < minDist;
			}


			return hit;
		}
		/// <summary>
		/// Maps the world XZ offset from the centred object into radar screen coordinates.
		/// </summary>
		public void UpdateRadarPosition( ModelObject radarCenteredObject, float radarRange, float radarRadius, Vector2 radarCenter )
		{
			//distance
			DiffVect = new Vector2( Translation.X - radarCenteredObject.Translation.X, Translation.Z - radarCenteredObject.Translation.Z );
			var lengthSquared = DiffVect.LengthSquared();

			DrawOnRadar = true;
			// Out-of-range objects are hidden only when Active; inactive objects stay drawn.
			// Example: with range 100 and radar radius 50, an offset of 40 units becomes 20.
			if ( Active && lengthSquared >= radarRange * radarRange )
				DrawOnRadar = false;

			// Scale to radar
			DiffVect *= radarRadius / radarRange;

			//spin according to the radar forward
			var angle = (float)Math.Atan2( radarCenteredObject.Forward.X, radarCenteredObject.Forward.Z );
			// Rotates by the centred object's heading so the radar turns with its facing.
			DiffVect = Vector2.Transform( DiffVect, Matrix.CreateRotationZ( angle ) );

			// move to position relative to the radar
			DiffVect += radarCenter;

			//height
			ScaleHeight = 1;
		}

		public bool SlidingCollision( ModelObject modelObject, bool slideOnY = false )
		{
			var hit = false;
			var dist = Vector3.Distance( modelObject.Translation, Translation );
			var minDist = Radius + modelObject.Radius;

			hit = dist < minDist;

			if ( hit )
			{
				var push = Translation - modelObject.Translation;
				push.Normalize();

				// Places this object at exactly touching distance from the other, plus epsilon,
				// along the push direction. Y changes only when slideOnY is set.
				var pos = modelObject.Translation + ( ( modelObject.Radius + Radius + float.Epsilon ) * push );

				Translation.X = pos.X;
				Translation.Z = pos.Z;

				if ( slideOnY )
					Translation.Y = pos.Y;
			}

			return hit;
		}

        /// <summary>
        /// Center starts at Translation plus the raw offset. UpdateBounds later reorients it to the
        /// object's axes.
        /// </summary>
        public void AddBoundingSphere(float radius, float offsetX = 0, float offsetY = 0, float offsetZ = 0)
        {
            Vector3 offset = new Vector3() { X = offsetX, Y = offsetY, Z = offsetZ };

            BoundObject boundingObject = new BoundObject();
            boundingObject.Center = Translation + offset;
            boundingObject.Radius = radius;
            boundingObject.Offset = offset;
            Boundingobjects.Add(boundingObject);
        }

		/// <summary>
		/// Same push-out as SlidingCollision, but against a list of spheres. Only the first overlap
		/// found is resolved.
		/// </summary>
		public bool SlidingCollisionWithBoundingObject( List<BoundObject> boundingobjects, bool slideOnY = false )
		{
            var hit = false;

			if ( boundingobjects.Count != 0 )
			{
                foreach (BoundObject t in boundingobjects)
                {
                    var dist = Vector3.Distance(t.Center, Translation);
                    var minDist = Radius + t.Radius;

                    hit = dist < minDist;
                    if (hit)
                    {
                        var push = Translation - t.Center;
                        push.Normalize();

                        var pos = t.Center + ( ( t.Radius + Radius + float.Epsilon ) * push );

                        Translation.X = pos.X;
                        Translation.Z = pos.Z;

                        if (slideOnY)
                            Translation.Y = pos.Y;

                        break;
                    }
                }
			}

			return hit;
		}

		public void UpdatePositionAndRotation( GameTime gameTime )
		{
			var elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

			// RotationAmount is treated as a per-second rate and becomes this frame's angle.
			RotationAmount *= elapsedTime;

			// Yaw is inverted while Up points downward.
			if ( Up.Y < 0 )
				RotationAmount.Y = -RotationAmount.Y;

			var matrix = Matrix.CreateFromAxisAngle( Right, RotationAmount.X ) *
				Matrix.CreateFromAxisAngle( Up, RotationAmount.Y ) *
				Matrix.CreateFromAxisAngle( Forward, RotationAmount.Z );

			Forward = Vector3.TransformNormal( Forward, matrix );
			Up = Vector3.TransformNormal( Up, matrix );

			Forward.Normalize();
			Up.Normalize();
			// Rebuilds Right and then Up from cross products, so the basis stays perpendicular
			// despite rounding drift.
			Right = Vector3.Cross( Forward, Up );
			Up = Vector3.Cross( Right, Forward );

			// Thrust is given in local axes and divided by Mass to give acceleration along
			// Forward, Right and Up.
			var fAdd = Forward * ThrustAmount.Z / Mass;
			var rAdd = Right * ThrustAmount.X / Mass;
			var uAdd = Up * ThrustAmount.Y / Mass;

			Velocity += fAdd * elapsedTime;
			Velocity += rAdd * elapsedTime;
			Velocity += uAdd * elapsedTime;

			Velocity *= Drag;

			Translation += Velocity * elapsedTime;

			World = Matrix.Identity;
			World.Forward = Forward;
			World.Up = Up;
			World.Right = Right;
			World.Translation = Translation;

			// The inputs are cleared, so callers must supply them again every frame.
			RotationAmount = Vector3.Zero;
			ThrustAmount = Vector3.Zero;
		}

		/// <summary>
		/// Damage lands only when ObjectTimer is zero or below. A hit sets the timer to stunTime
		/// milliseconds, and this class never counts it down.
		/// </summary>
		public bool HitObject( float damage, int stunTime, GameTime gameTime )
		{
			if ( ObjectTimer.TotalSeconds <= 0 )
			{
				ObjectTimer = new TimeSpan( 0, 0, 0, 0, stunTime );
				Health -= damage;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Call this after UpdatePositionAndRotation so the spheres use the new basis and
		/// Translation.
		/// </summary>
		public void UpdateBounds()
		{
			foreach ( var boundCircle in Boundingobjects )
			{
				boundCircle.Center = Translation;
				boundCircle.Center += Forward * -boundCircle.Offset.Z;
				boundCircle.Center += Up * boundCircle.Offset.Y;
				boundCircle.Center += Right * boundCircle.Offset.X;
			}
		}
	}
}
