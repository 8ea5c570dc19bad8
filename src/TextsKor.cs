/*
 * Supplies one static array of Korean display strings that scripts read through the class itself,
 * with no instance of this MonoBehaviour needed.
 */
using UnityEngine;

public partial class TextsKor : MonoBehaviour
{
    /// <summary>
    /// Ten entries: heading at 0, tips at 1 and 2, empty slots 3 to 8, L_end at 9; static and not
    /// readonly, so any write is seen by every reader.
    /// </summary>
    public static string [] msText = 
    {
        "준비사항"                                           ,        
        "바닥의 그림이 클리어후 정답입니다."                       ,        
        "색칠되는 정도는 터치 속도에 비례합니다."              ,        
        ""                                                  ,        
        ""                                                  ,        
        ""                                                  ,        
        ""                                                  ,        
        ""                                                  ,        
        ""                                                  ,        
  
        "L_end"
     };
}
