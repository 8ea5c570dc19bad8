using UnityEngine;

public partial class TextsChin : MonoBehaviour
{
}
