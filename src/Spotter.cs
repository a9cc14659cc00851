/*
 * Spawns objPrefab at a random spot point after a random delay between minTimeToSpot and
 * maxTimeToSpot, then draws a new delay and repeats each time the delay runs out.
 */
using UnityEngine;

public class Spotter : MonoBehaviour {

    public GameObject objPrefab;
    public Transform[] spotPoints;
    public float minTimeToSpot = 2f;
    public float maxTimeToSpot = 5f;

    private float _timeToNextSpot = -1f;

	void OnEnable()
    {
        UpdateSpotTime();
    }
    
    void Update ()
    {
        // A delay that is not positive stops the cycle, so a minimum and maximum of 0 spawn
        // nothing.
        if (_timeToNextSpot > 0)
        {
            _timeToNextSpot -= Time.deltaTime;
            if (_timeToNextSpot <= 0)
            {
                SpotNow();
                UpdateSpotTime();
            }
        }
	}

    private void UpdateSpotTime()
    {
        _timeToNextSpot = Random.Range(minTimeToSpot, maxTimeToSpot);
    }

    public void SpotNow()
    {
        if (spotPoints.Length == 0 || objPrefab == null) return;

        // The integer Random.Range excludes its maximum, so the index stays within the array.
        Vector3 randomPoint = spotPoints[Random.Range(0, spotPoints.Length)].position;

        Instantiate(objPrefab, randomPoint, Quaternion.identity);
    }
}
