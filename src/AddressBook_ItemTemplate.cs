/// <summary>
/// Displays information in the first columns of AddressBook.xaml under Networking Services.
/// </summary>
public class AddressBook_ItemTemplate
{
    /// <summary>
    /// All three values are plain strings, so the ping result is kept as display text.
    /// </summary>
    public string IP { get; set; }
    public string Description { get; set; }
    public string Ping { get; set; }
}
