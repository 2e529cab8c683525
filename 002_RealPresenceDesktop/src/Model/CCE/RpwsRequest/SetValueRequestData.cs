/*
 * Plain holder pairing a request type with a string value; unlike its neighbours it carries no
 * data contract attributes.
 */
namespace RealPresenceDesktop.Model.CCE.RpwsRequest
{
    public class SetValueRequestData
    {
        public RPWS_REQUEST_TYPE type
        {
            get; set;
        }

        public string value
        {
            get; set;
        }
    }
}
