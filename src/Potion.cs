/*
 * A potion type with its restore values, price and charges. UsePotion spends one charge only when
 * currPociones is above zero, so the count never goes negative.
 */
using UnityEngine;

public class Potion : MonoBehaviour
{
    public string   name = string.Empty;
    public int      vida;
    public int      ki;  
    public int      coste = 1000;
    public int      numVeces = 1; 
    public int      maxPociones = 3;
    public int      currPociones;
    public Rect     imgCoords;

    public Potion()
    { }

    public bool UsePotion()
    {
        if(currPociones > 0)
        {
            currPociones--;
            return true;
        }

        return false;
    }
}
