/*
 * Evaluates a cubic polynomial from four coefficients, and from a terrain creates a new "Path"
 * object with a mesh filter, mesh renderer and AttachedPathScript, linked back to that terrain and
 * told to build its path.
 */
using UnityEngine;
/*
    Simple cubic polynomial evaluator
*/
public class Cubic
{
    private float a, b, c, d;
    public Cubic(float a, float b, float c, float d)
    {
        this.a = a;
        this.b = b;
        this.c = c;
        this.d = d;
    }
    public float eval(float u)
    {
        // Horner's form of a + b*u + c*u^2 + d*u^3; for a=1, b=2, c=0, d=1 and u=2 it gives
        // ((1*2+0)*2+2)*2+1 = 13.
        return (((this.d * u) + this.c) * u + this.b) * u + this.a;
    }
}
/*
    This script must be attached to a terrain.
    
    It creates new path objects and attaches them to the terrain.
*/
[ExecuteInEditMode]
public class PathScript : MonoBehaviour
{
    public void Start()
    {
        Terrain ter = (Terrain)this.gameObject.GetComponent(typeof(Terrain));
        if (ter == null)
        {
            Debug.LogError("This script must be attached to a terrain object - Null reference will be thrown");
        }
    }
    public void NewPath()
    {
        GameObject path = new GameObject();
        path.name = "Path";
        path.AddComponent(typeof(MeshFilter));
        path.AddComponent(typeof(MeshRenderer));
        path.AddComponent<AttachedPathScript>();
        AttachedPathScript aps = (AttachedPathScript) path.GetComponent("AttachedPathScript");
        aps.pathMesh = path;
        aps.parentTerrain = this.gameObject;
        aps.NewPath();
    }
}
