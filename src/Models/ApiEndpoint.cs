/*
 * An API address paired with a name to show it by.
 */
namespace PlayRoomClient.Models;

public class ApiEndpoint
{
    public string DisplayName { get; set; } = "";

    public string FullUrl { get; set; } = "";
}
