// Stand-in for UnityEngine.AI.NavMeshAgent: no navigation mesh here; ResetPath has nothing to clear.
namespace UnityEngine.AI
{
	public sealed class NavMeshAgent : Behaviour
	{
		public void ResetPath()
		{
		}
	}
}
