/*
 * Holds a list of answers together with the questionnaire's type and its total number of
 * questions.
 */
using System.Collections.Generic;
using DraleRen.Models.Json;

namespace DraleRen.Models
{
    public class QuestionnaireAnswerStore
    {
        public QuestionnaireType QuestionnaireType { get; set; }
        public int TotalNumberOfQuestions { get; set; }
        public List<QuestionnaireAnswer> Answers { get; set; }
    }
}
