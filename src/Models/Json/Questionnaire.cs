/*
 * Newtonsoft.Json shapes for questionnaire answers under an "installer-quiz" root key. That key is
 * not a valid C# name, so it needs an explicit JsonProperty.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace DraleRen.Models.Json
{
    public class InstallerQuiz
    {
        /// <summary>
        /// The value is read as an int, so the JSON number must fit in 32 bits.
        /// </summary>
        [JsonProperty("timestamp")]
        public int Timestamp { get; set; }

        [JsonProperty("answers")]
        public List<QuestionnaireAnswer> Answers { get; set; }
    }

    public class QuestionnaireModel
    {
        [JsonProperty("installer-quiz")]
        public InstallerQuiz InstallerQuiz { get; set; }
    }

    public class QuestionnaireAnswer
    {
        public string Key { get; set; }
        public bool Answered { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
