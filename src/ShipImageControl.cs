/*
 * Builds a display-only copy of a ship model for a preview view. Setup looks up the fixed child
 * hierarchy. When the model ID changes, it replaces the shown model with a fresh prefab instance
 * and strips its gameplay and sound components. It also sets the thruster material and adjusts the
 * camera height, light range and spin speed to the ship's class and size. UpdateThrusters only
 * swaps the thruster material on the model already shown.
 */
using UnityEngine;

public class ShipImageControl : MonoBehaviour {
    public int currModelID = -1;
    /// <summary>
    /// The y value is overwritten by Setup depending on ship class; x and z stay as set here or in
    /// the inspector.
    /// </summary>
    public Vector3 cameraPos = new Vector3(0, 2.5f, -5.5f);

    Transform modelTrans;
    Transform cameraBaseTrans;
    Transform cameraTrans;
    Light lightObj;
    ModelRotator rotator;

    /// <summary>
    /// Assumes a "Model" child with a ModelRotator and a "CameraBase" child whose first child is
    /// the camera. The camera's own first child must carry the Light.
    /// </summary>
    void Validate() {
        modelTrans = transform.Find("Model");
        rotator = modelTrans.GetComponent<ModelRotator>();
        cameraBaseTrans = transform.Find("CameraBase");
        cameraTrans = cameraBaseTrans.GetChild(0);
        lightObj = cameraTrans.GetChild(0).GetComponent<Light>();
    }

    /// <summary>
    /// Uses modelTrans, which Validate sets, so Setup must have run at least once.
    /// </summary>
    public void UpdateThrusters(SpaceShip ss) {
        Material thrusterMat = EquipmentDB.GetThrusterExhaustMat(ss.thrusterMatIndex);
        Transform thrusterGeoTrans = modelTrans.GetChild(0).Find("Thrusters");
        for(int i=0;i<thrusterGeoTrans.childCount;i++) {
            thrusterGeoTrans.GetChild(i).GetComponent<ParticleSystem>().GetComponent<Renderer>().material = thrusterMat;
        }
    }

    public void Setup(SpaceShip ss) {
        Validate();
        int modelID = ss.shipData.shipModelID;
        // When the model ID is unchanged nothing is rebuilt, including the thrusters;
        // UpdateThrusters covers a material change alone.
        if(modelID != currModelID) {

            if(modelTrans.childCount > 0) {
                // Destroy only takes effect at the end of the frame. Unparenting the old model
                // right away keeps it from staying child 0, so GetChild(0) in UpdateThrusters
                // finds the new instance.
                Destroy(modelTrans.GetChild(0).gameObject);
                modelTrans.GetChild(0).SetParent(null);
            }

            
            // The ID is padded to two digits, so model 7 loads "Ship Models/ShipModel07".
            Transform instance = Instantiate(ObjManager.GetShip("Ship Models/ShipModel"+modelID.ToString("D2")), modelTrans).transform;

            ShipModelData shipModelData = instance.GetComponent<ShipModel>().data;
            Vector3 visualScale = new Vector3(shipModelData.sizeScale, shipModelData.sizeScale, shipModelData.sizeScale);

            // Classes up to Carrier in enum order get a camera height of 4; all later classes get
            // 3.
            if(shipModelData.shipClass <= ShipModelData.ShipClass.Carrier) {
                cameraPos.y = 4f;
            }
            else {
                cameraPos.y = 3f;
            }
            cameraTrans.localPosition = cameraPos;
            // For example, a sizeScale of 1 gives a light range of 45.
            lightObj.range = 10f + (35f * shipModelData.sizeScale);

            // Larger class values spin slower; a class value of 2 gives 50 - 12 = 38.
            rotator.rotationVelocity.y = 50 - ((int) shipModelData.shipClass) * 6;

            Material thrusterMat = EquipmentDB.GetThrusterExhaustMat(ss.thrusterMatIndex);
            Transform thrusterGeoTrans = instance.Find("Thrusters");
            for(int i=0;i<thrusterGeoTrans.childCount;i++) {
                // Removing each thruster's AudioSource keeps the preview silent.
                Destroy(thrusterGeoTrans.GetChild(i).GetComponent<AudioSource>());
                thrusterGeoTrans.GetChild(i).GetComponent<ParticleSystem>().GetComponent<Renderer>().material = thrusterMat;
            }

            // Dropping SpaceShip and Collider keeps the copy from acting as a gameplay ship.
            Destroy(instance.GetComponent<SpaceShip>());
            Destroy(instance.GetComponent<Collider>());
            
            Transform weaponSlotsTrans = instance.Find("WeaponSlots");
            WeaponTurret weapon;
            for(int i=0;i<weaponSlotsTrans.childCount;i++) {
                weapon = weaponSlotsTrans.GetChild(i).GetComponent<WeaponTurret>();
                if(weapon != null) {
                    Destroy(weapon);
                }
                if(weaponSlotsTrans.GetChild(i).Find("MuzzleFlash")) {
                    Destroy(weaponSlotsTrans.GetChild(i).Find("MuzzleFlash").gameObject);
                }
            }
            

            instance.localScale = visualScale;
            instance.localEulerAngles = new Vector3(0,0,0);

            // The camera base is scaled like the ship, so the camera offset grows with the model
            // and the framing stays similar.
            cameraBaseTrans.localScale = visualScale;

            currModelID = modelID;
        }
    }
}
