/*
 * Models a meetingCollab recording event whose required value is a RecordingInfo. RecordingInfo
 * holds an optional error text, whether recording is on, start and stop timestamps as strings, and
 * a recording id. IsOK and GetError both read value.error, so value must be non-null before either
 * is called.
 */
using RealPresenceDesktop.Utilities;
using System;
using System.Runtime.Serialization;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    [DataContract]
    public class RecordingStatus : IResponse
    {
        private String m_source;
        [DataMember(IsRequired = true)]
        public String source
        {
            get { return m_source; }
            set { m_source = value; }
        }
        private String m_event;
        [DataMember(IsRequired = true)]
        public String @event
        {
            get { return m_event; }
            set { m_event = value; }
        }
        private RecordingInfo m_value;
        [DataMember(IsRequired = true)]
        public Model.CCE.RpwsResponse.MeetingCollab.RecordingInfo value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public bool IsOK()
        {
            // Check XML-API StopRecordingInd()/SartRecordingInd()'s result
            // to make sure the recording is start/stop successfully.
            // If recording working well, return true;
            // else return false. 
            if (String.IsNullOrEmpty(value.error))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns value.error unchanged, so on success the result can be null or empty rather than
        /// String.Empty.
        /// </summary>
        public string GetError()
        {
            return value.error;
        }
    }

    [DataContract]
    public class RecordingInfo
    {
        /// <summary>
        /// An empty string counts the same as a missing error in IsOK, so {"error":""} is treated
        /// as success.
        /// </summary>
        private String m_error;
        [DataMember(IsRequired = false)]
        public String error
        {
            get { return m_error; }
            set { m_error = value; }
        }
        /// <summary>
        /// The value-type members default when absent: recording becomes false and recordingID
        /// becomes 0. These defaults cannot be told apart from an explicit false or 0 in the JSON.
        /// </summary>
        private Boolean m_recording;
        [DataMember(IsRequired = false)]
        public Boolean recording
        {
            get { return m_recording; }
            set { m_recording = value; }
        }
        private String m_startTimeStamp;
        [DataMember(IsRequired = false)]
        public String startTimeStamp
        {
            get { return m_startTimeStamp; }
            set { m_startTimeStamp = value; }
        }
        private String m_stopTimeStamp;
        [DataMember(IsRequired = false)]
        public String stopTimeStamp
        {
            get { return m_stopTimeStamp; }
            set { m_stopTimeStamp = value; }
        }
        private Int32 m_recordingID;
        [DataMember(IsRequired = false)]
        public Int32 recordingID
        {
            get { return m_recordingID; }
            set { m_recordingID = value; }
        }

    }
}
