// Stand-in for Holoville's HOTween tweening library (namespace Holoville.HOTween). The game only imports the
// namespace (Talrora/Managers/CustomerRelationshipManager.cs) and calls none of it: the namespace and its main
// class are declared so that import resolves; no tween of it is ever made.
namespace Holoville.HOTween
{
	public static class HOTween
	{
	}
}
