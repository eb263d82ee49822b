namespace audiotools
{
    public delegate void EvaluationDoneEventHandler(object sender, EvaluationDoneEventArgs e);
}
