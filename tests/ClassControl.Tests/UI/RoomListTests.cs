using ClassControl.CommonUtils.Helpers;
using ClassControl.Domain.Models.Classroom;
using ClassControl.Tests.External;
using ClassControl.UI.ViewModel;
using Xunit;

namespace ClassControl.Tests.UI;

/// <summary>The home page's class list (RoomViewModel) as the repository's room callbacks drive it.</summary>
[Collection(DataFolderCollection.Name)]
public class RoomListTests
{
    private static Classroom Room(string name, int? iconId = null) => new()
    {
        Id = Guid.NewGuid(),
        Name = name,
        ClassroomIcon = iconId is { } id ? new ClassroomIcon { IconId = id, IconColorId = id } : null!,
    };

    [Fact]
    public void StoredRooms_AreListedNewFirstThenInTheSavedOrder_AndTheNewOrderIsSaved()
    {
        var repository = UiServices.Repository;
        var (math, english, music) = (Room("Math", 2), Room("English", 3), Room(null!));
        repository.SaveRoomOrderPersisted(new Dictionary<string, int> { [english.Id.ToString()] = 1, [math.Id.ToString()] = 2 });

        using var rooms = new RoomViewModel("test-rooms-order");
        repository.SetAllRooms(new[] { math, english, music });

        Assert.Equal(new[] { music.Id, english.Id, math.Id }, rooms.RoomsList.Select(r => r.Id));
        Assert.Equal(new[] { 1, 2, 3 }, rooms.RoomsList.Select(r => r.DisplayOrder));
        var saved = repository.GetRoomOrderPersisted();
        Assert.Equal(new[] { 1, 2, 3 }, new[] { music, english, math }.Select(r => saved[r.Id.ToString()]));

        // Shown with the server's subject icon, or a subject icon and a name when the server sends none.
        Assert.Equal(SubjectIcons.Mathematics, rooms.RoomsList[2].Icon);
        Assert.Equal("Unknown Class", rooms.RoomsList[0].Name);
        Assert.False(string.IsNullOrEmpty(rooms.RoomsList[0].Icon));

        // A room deleted on the server leaves the list; clearing all rooms empties it.
        repository.RemoveRoomById(english.Id.ToString());
        Assert.Equal(new[] { music.Id, math.Id }, rooms.RoomsList.Select(r => r.Id));
        repository.ClearAllRooms();
        Assert.Empty(rooms.RoomsList);
    }
}
