using UnityEngine;

// each player's weapons, registered by the weapons themselves
public class GKController_UnderSiege : MonoBehaviour
{
	[System.Serializable]
	public class Remote
	{
		public scrCatapultBehaviour crossbow;
		public scrCatapultBehaviour catapult;
	}
	
	public Remote[] remotes = new Remote[] { new Remote(), new Remote() };
}
