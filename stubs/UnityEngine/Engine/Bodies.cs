// Stand-in for Unity's engine API (UnityEngine): Rigidbody and CharacterController. There is no physics
// simulation: a body keeps its settings and velocity (forces change the velocity); a character controller
// moves its transform by the motion it is given and stands on the ground.
namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4
	}

	public class Rigidbody : Component
	{
		[SerializeField] private float m_Mass = 1f;
		[SerializeField] private bool m_UseGravity = true;
		[SerializeField] private bool m_IsKinematic;

		private Vector3 m_Velocity;

		public bool useGravity
		{
			get { return m_UseGravity; }
			set { m_UseGravity = value; }
		}

		public bool isKinematic
		{
			get { return m_IsKinematic; }
			set { m_IsKinematic = value; }
		}

		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

		// A kinematic body ignores forces, as in Unity.
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (m_IsKinematic)
			{
				return;
			}
			switch (mode)
			{
				case ForceMode.Force: m_Velocity += force * (Time.deltaTime / m_Mass); break;
				case ForceMode.Acceleration: m_Velocity += force * Time.deltaTime; break;
				case ForceMode.Impulse: m_Velocity += force / m_Mass; break;
				default: m_Velocity += force; break;
			}
		}
	}

	public class CharacterController : Collider
	{
		[SerializeField] private float m_Height = 2f;
		[SerializeField] private float m_Radius = 0.5f;
		[SerializeField] private Vector3 m_Center;

		// No colliders to stand on are simulated: the controller is always on the ground.
		public bool isGrounded
		{
			get { return true; }
		}

		internal override Bounds LocalBox
		{
			get { return new Bounds(m_Center, new Vector3(m_Radius * 2f, Mathf.Max(m_Height, m_Radius * 2f), m_Radius * 2f)); }
		}

		public CollisionFlags Move(Vector3 motion)
		{
			transform.position += motion;
			return CollisionFlags.Below;
		}

		// Moves at speed (units per second) along the ground: the vertical part is dropped.
		public bool SimpleMove(Vector3 speed)
		{
			speed.y = 0f;
			Move(speed * Time.deltaTime);
			return isGrounded;
		}
	}
}
