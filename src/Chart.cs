/// <summary>
/// Holds one song's data from its .chart header: timing, credits, jacket path, unlock key, a level
/// for each difficulty, and playback volume as a fraction of full.
/// </summary>
public class Chart
{
    public float bpm;
    public float offset;
    public int beat;
    public string songID = "";
    public string songTitle = "";
    public string composer = "";
    public string chartEditor = "";
    public string illustrator = "";
    public string jacketPath = "";
    public string wav = "";
    public string unlock = "";
    public int[] level = new int[3];
    public string chartFile = "";
    public float songVol = 1.0f;
}
