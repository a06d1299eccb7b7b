/*
 * A question's identifiers and answer counts. Every field starts at -1, which fails the validity
 * check, and equality compares all four fields.
 */
namespace RemoteService.Model.XmlRpc.Protocol
{
  public class Question
  {
     public Question()
    {

    }

    /// <summary>
    /// Ids and quantities must be at least 1, while QuestionNumber may be 0, so a fresh instance is
    /// invalid.
    /// </summary>
    public bool IsValid()
    {
        return (QuestionId > 0 &&
            AnswerQuantity > 0 &&
            CorrectAnswerQuantity > 0 &&
            QuestionNumber > -1);

    }

    public int QuestionId = -1;
    public int AnswerQuantity = -1;
    public int CorrectAnswerQuantity = -1;
    public int QuestionNumber = -1;

    public override bool Equals(object other)
    {
      if (other is Question)
      {
        Question question = (Question)other;
        return ((question.QuestionId == QuestionId) && (question.AnswerQuantity == AnswerQuantity) && (question.CorrectAnswerQuantity == CorrectAnswerQuantity)
          && (question.QuestionNumber == QuestionNumber));

      }

      return false;

    }

    /// <summary>
    /// Hashing on QuestionId alone stays consistent with Equals, because equal questions always
    /// share that id.
    /// </summary>
    public override int GetHashCode()
    {
      return QuestionId.GetHashCode();
    }
  }
}
