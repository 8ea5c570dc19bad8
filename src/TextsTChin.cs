using UnityEngine;

public partial class TextsTChin : MonoBehaviour {
}
