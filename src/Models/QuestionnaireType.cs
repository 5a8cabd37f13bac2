namespace DraleRen.Models
{
    public enum QuestionnaireType
    {
        CNC,
        Robots,
        Both,
        Skipped
    }
}
