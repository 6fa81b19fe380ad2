/*
 * Concrete singleton answer popup that uses the generic base unchanged.
 */
using UnityEngine;

public class BasicAnswerPopup : AnswerPopup<BasicAnswerPopup>
{
    
}
