using System.Collections.Generic;
using System.Json;

namespace NorvaLix.Models
{
    /// <summary>
    /// A meeting room of a meeting room block, with its agendas. The LAYOUT values are those of
    /// the block's "layout".
    /// </summary>
    public class MeetingRoom
    {
        public const string LAYOUT_MULTI_COLUMN = "multi_column";
        public const string LAYOUT_SINGLE_AGENDA = "single_agenda";
        public const string LAYOUT_SINGLE_COLUMN = "single_column";

        public string uuid { get; set; }
        public string name { get; set; }
        public List<MeetingRoomAgenda> agendas { get; set; } = new List<MeetingRoomAgenda>();

        /// <summary>
        /// Reads the block's "rooms":
        /// [{"uuid": "...", "name": "...", "agendas": [{"title": "...", "subtitle": "...",
        ///   "startdate": "yyyy-MM-dd", "enddate": "yyyy-MM-dd", "starttime": "HH:mm", "endtime": "HH:mm",
        ///   "startdatetime": "yyyy-MM-dd HH:mm:ss", "enddatetime": "yyyy-MM-dd HH:mm:ss"}, ...]}, ...]
        /// A missing or null field reads as an empty string, missing agendas as none.
        /// </summary>
        public static List<MeetingRoom> convertJsonToList(JsonArray rooms)
        {
            List<MeetingRoom> meetingRooms = new List<MeetingRoom>();
            foreach (JsonValue jsonRoom in rooms)
            {
                MeetingRoom room = new MeetingRoom();
                room.uuid = getString(jsonRoom, "uuid");
                room.name = getString(jsonRoom, "name");
                JsonArray jsonAgendas = null;
                if (jsonRoom.ContainsKey("agendas"))
                {
                    jsonAgendas = jsonRoom["agendas"] as JsonArray;
                }

                if (jsonAgendas != null)
                {
                    foreach (JsonValue jsonAgenda in jsonAgendas)
                    {
                        MeetingRoomAgenda agenda = new MeetingRoomAgenda();
                        agenda.meetingRoom = room;
                        agenda.title = getString(jsonAgenda, "title");
                        agenda.subtitle = getString(jsonAgenda, "subtitle");
                        agenda.startdate = getString(jsonAgenda, "startdate");
                        agenda.enddate = getString(jsonAgenda, "enddate");
                        agenda.starttime = getString(jsonAgenda, "starttime");
                        agenda.endtime = getString(jsonAgenda, "endtime");
                        agenda.startdatetime = getString(jsonAgenda, "startdatetime");
                        agenda.enddatetime = getString(jsonAgenda, "enddatetime");
                        room.agendas.Add(agenda);
                    }
                }
                meetingRooms.Add(room);
            }

            return meetingRooms;
        }

        private static string getString(JsonValue item, string key)
        {
            return item.ContainsKey(key) && item[key] != null ? (string)item[key] : "";
        }
    }
}
