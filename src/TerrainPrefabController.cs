using UnityEngine;

/// <summary>
/// Sits on the level's terrain: makes and removes the level's environment object, and reports when the
/// player's car touches the terrain so that it can be put back on the road.
/// </summary>
public class TerrainPrefabController : MonoBehaviour
{
    public GameObject prefab;

    private GameObject enviromentObject;

    public void GenerateEnviromentObject()
    {
        enviromentObject = Instantiate(prefab, transform.position, Quaternion.identity) as GameObject;
    }

    public void ClearEnviroment()
    {
        Destroy(enviromentObject);
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            com.ootii.Messages.MessageDispatcher.SendMessage(this, "OnTerrainTouch", null, 0f);
        }
    }
}
