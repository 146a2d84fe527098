namespace FENLARIA.PL.Models
{
    /// <summary>
    /// Prefix of the area settings title key; the key is the member's name followed by "_1".
    /// </summary>
    public enum UCRUC
    {
        COMM,
    }
}
