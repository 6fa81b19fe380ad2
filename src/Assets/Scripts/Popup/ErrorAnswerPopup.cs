// The game's error popup: an answer popup of its own, so errors show beside other questions.
using UnityEngine;

public class ErrorAnswerPopup : AnswerPopup<ErrorAnswerPopup>
{

}
