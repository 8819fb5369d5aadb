/*
 * Shows a level by activating the children "Level 1" to "Level 5" up to the given level and
 * deactivating the others.
 */
using UnityEngine;

public class StoreItemLevelBar : MonoBehaviour {

    private int level;

    private Transform _transform;

    void Awake()
    {
        _transform = transform;
    }

    public void Level(int level)
    {
        // A level above 5 shows all five children; zero or a negative level hides them all.
        for (int i = 1; i <= 5; i++)
        {
            if (i <= level)
            {
                _transform.FindChild("Level " + i).gameObject.SetActive(true);
            }
            else
            {
                _transform.FindChild("Level " + i).gameObject.SetActive(false);
            }
        }
    }


}
