/*
 * Declares manager interfaces with no members, so any class can implement one with nothing to
 * provide, and a reference of such a type gives access to nothing beyond the members of object.
 */
namespace ZALRELIN.Device
{
    // The managers of a phone that a memory card does not have; the module only names them.

    public interface IFileManager { }

    public interface IDaemonManager { }

    public interface IDeviceSettings { }

    public interface IDataStatistics { }

    public interface IContactManager { }

    public interface ISmsManager { }

    public interface IAppManager { }

    public interface IMediaLibManager { }

    public interface ICallManager { }

    public interface IBlockedListManager { }

    public interface ICalendarManager { }

    public interface IAlarmClockManager { }

    public interface IBrowserMarkManager { }

    public interface IBrowserHistoryManager { }

    public interface INotesManager { }

    public interface IRingtoneManager { }

    public interface IRecordingManager { }

    public interface IVoicemailManager { }

    public interface IReminderManager { }

    public interface IWhatsappManager { }

    public interface IWeChatManager { }

    public interface IAppListManager { }

    /// <summary>
    /// Adding a member to any of these 23 empty interfaces obliges every class that implements it
    /// to provide that member.
    /// </summary>
    public interface IFavoriteFolders { }
}
