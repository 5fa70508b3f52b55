/*
 * Builds the hub's tower reference grid. Awake looks up a fixed list of tower prototypes by name.
 * Start then instantiates one details prefab per prototype under FirstInfoAnchor in a two-column
 * layout, fills it in, and runs the base Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIHubTowerInfo : UIHubInfo
{
	public GameObject TowerInfoPrefab;
	public Transform FirstInfoAnchor;
	public Vector2 InfoSpacing;

	// state
	private List<CUnitProto> mTowerProtosToShow = new List<CUnitProto>();

	protected override void Awake()
	{
		// create list of protos
		mTowerProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("BulletTower") as CUnitProto);
		// The add order sets the grid order; "as CUnitProto" yields null for any prototype that is
		// not a CUnitProto.
		mTowerProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("MissileTower") as CUnitProto);
		mTowerProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("RailgunTower") as CUnitProto);
		mTowerProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("FrostTower") as CUnitProto);
		mTowerProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("AntiAirTower") as CUnitProto);
		mTowerProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("PlasmaTower") as CUnitProto);
		mTowerProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("MortarTower") as CUnitProto);
		mTowerProtosToShow.Add(CGame.GameDB.GetProto<CEntityProto>("ChargerTower") as CUnitProto);

		base.Awake();
	}

	// Use this for initialization
	protected override void Start()
	{
		// Start runs after Awake, so the list is complete before the grid is built.
		for (int i = 0; i < mTowerProtosToShow.Count; i++) 
		{
			// create
			var obj = CUtility.InstantiateAsChild(TowerInfoPrefab, FirstInfoAnchor);
			
			// pos
			var targetPos = new Vector3(InfoSpacing.x*(i%2), -InfoSpacing.y*(i/2), 0);
			// i%2 picks the column and i/2 the row, growing downward. With spacing (4, 3), item 3
			// lands at (4, -3): second column, second row.
			obj.transform.localPosition = targetPos;
			
			// config
			var comp = obj.GetComponent<UIProtoTowerDetails>();
			// Relies on the prefab carrying UIProtoTowerDetails; GetComponent returns null
			// otherwise.
			comp.PopulateInfo(mTowerProtosToShow[i], true);
		}

		// base.Start runs after the grid exists and then applies the demo/full-version root
		// toggle.
		base.Start();
	}
}
