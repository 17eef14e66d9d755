/*
 * A note row with no stored key: LocalNoteID is the row hash, so editing any field gives the note
 * a new ID, and two notes with identical fields share one ID.
 */
namespace DataModels.CRMModels
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMNote
    {
        public string PatientID { get; set; }
        public string AppointmentID { get; set; }
        public string NoteType { get; set; }
        public string NoteText { get; set; }
        public string NoteDate { get; set; }
        public string PracticeID { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string LocalNoteID => GetRowHash();
        public string GetRowHash()
        {
            string data = PatientID + "~" + AppointmentID + "~" + NoteType + "~" + NoteText + "~" + NoteDate + "~" + PracticeID;

            RowHashGenerator rowHashGenerator = new RowHashGenerator();
            return rowHashGenerator.GetRowHash(data);
        }
    }
}
