namespace audiotools
{
    public delegate void RenderingDoneEventHandler(object sender, RenderingDoneEventArgs e);
}
