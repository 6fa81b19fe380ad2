/*
 * An AnswerPopup type of its own, adding no members to it.
 */
using UnityEngine;

public class ErrorAnswerPopup : AnswerPopup<ErrorAnswerPopup>
{

}
