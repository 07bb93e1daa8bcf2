// Stand-in for the DOTween tweening library, which no registry here serves.
// The game makes no tweens, so there is nothing to kill.
namespace DG.Tweening
{
	public static class DOTween
	{
		public static int KillAll(bool complete) => 0;
	}
}
