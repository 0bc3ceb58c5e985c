/*
 * Loads the powerup pool and passes it to the view in Initialize, which must run before
 * PlacePowerup; placement itself is done by the view.
 */
using UnityEngine;
using Bingo;

public class PowerupController : Controller <SonicSurge, PowerupModel, PowerupView> {
		
	public void Initialize()
	{
		model.LoadResources();
		
		view.Initialize(model);
	}
	
	public void PlacePowerup(Vector3 position)
	{
		view.PlacePowerup(position);
	}

}
