/*
 * Builds the hub's vehicle reference grid. Awake looks up ten vehicle prototypes by name,
 * including four bosses. Start instantiates one details prefab per prototype under FirstInfoAnchor
 * in two columns, populates it, and then runs the base Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIHubVehicleInfo : UIHubInfo
{
	public GameObject VehicleInfoPrefab;
	public Transform FirstInfoAnchor;
	public Vector2 InfoSpacing;

	// state
	private List<CUnitProto> mVehicleProtosToShow = new List<CUnitProto>();
	
	// Use this for initialization
	protected override void Awake()
	{
		// create list of protos
		mVehicleProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("VehicleStandard") as CUnitProto);
		// The order of these adds is the order the vehicles appear in the grid; a name whose
		// prototype is not a CUnitProto yields a null entry.
		mVehicleProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("VehicleFast") as CUnitProto);
		mVehicleProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("VehicleSoaker") as CUnitProto);
		mVehicleProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("VehicleArmored") as CUnitProto);
		mVehicleProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("VehicleAerialStandard") as CUnitProto);
		mVehicleProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("VehicleZoomer") as CUnitProto);
		mVehicleProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("VehicleBoss1") as CUnitProto);
		mVehicleProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("VehicleBoss2") as CUnitProto);
		mVehicleProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("VehicleBoss3") as CUnitProto);
		mVehicleProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("VehicleBoss4") as CUnitProto);
		
		base.Awake();
	}
	
	// Use this for initialization
	protected override void Start()
	{
		// Runs after Awake has filled the list, so every entry gets a slot.
		for (int i = 0; i < mVehicleProtosToShow.Count; i++) 
		{
			// create
			var obj = CUtility.InstantiateAsChild(VehicleInfoPrefab, FirstInfoAnchor);
			
			// pos
			var targetPos = new Vector3(InfoSpacing.x*(i%2), -InfoSpacing.y*(i/2), 0);
			// Column is i%2 and row is i/2, so ten entries make five rows. The last, index 9 with
			// spacing (4, 3), sits at (4, -12).
			obj.transform.localPosition = targetPos;
			
			// config
			var comp = obj.GetComponent<UIProtoVehicleDetails>();
			// Relies on the prefab carrying UIProtoVehicleDetails; without it GetComponent returns
			// null.
			comp.PopulateInfo(mVehicleProtosToShow[i], true);
		}
		
		// Calls the base Start last, after the grid is in place, to apply the demo/full-version
		// toggle.
		base.Start();
	}
}
