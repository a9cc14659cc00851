/*
 * At start, fills the main camera's orthographic view with copies of tilePrefab parented under
 * this object. The tile size comes from the prefab's SpriteRenderer bounds, and without a
 * SpriteRenderer no tiles are made.
 */
using UnityEngine;

public class TiledSprite : MonoBehaviour
{
    [SerializeField]
    public GameObject tilePrefab;

    // Use this for initialization
    void Start ()
    {
        if (tilePrefab.GetComponent<Renderer>() == null)
        {
            Debug.LogError("There is no renderer available to fill background.");
        }

        SpriteRenderer sr = tilePrefab.GetComponent<SpriteRenderer>();

        if (sr == null) return;

            Vector2 tileSize = sr.bounds.size;

        var cam = Camera.main;
        // Half-width over tile width: size 5, aspect 1.6 and tile 2 give ceil(8 / 2) = 4, so x
        // runs from -4 to 3 and covers -8 to 8.
        int numberOfTilesWide = Mathf.CeilToInt( cam.aspect * cam.orthographicSize / tileSize.x);
        int numberOfTilesHigh = Mathf.CeilToInt(cam.orthographicSize / tileSize.y);

        for (int x = -numberOfTilesWide; x < numberOfTilesWide; x++)
        {
            for (int y = -numberOfTilesHigh; y < numberOfTilesHigh; y++)
            {
                // The half-tile offset aligns tile edges with the world origin, which centres the
                // grid on the origin rather than on the camera.
                Vector2 position = new Vector2( x * tileSize.x + tileSize.x / 2, y * tileSize.y + tileSize.y / 2 );
                GameObject tile = Instantiate(tilePrefab, position, Quaternion.identity);
                tile.transform.parent = gameObject.transform;
            }
        }
    }
}
