// Stand-in for UnityEngine.AI.NavMeshAgent: no navigation mesh here; the agent only keeps whether it has a path.
namespace UnityEngine.AI
{
	public sealed class NavMeshAgent : Behaviour
	{
		public bool hasPath { get; private set; }

		public void ResetPath()
		{
			hasPath = false;
		}
	}
}
