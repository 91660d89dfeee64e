/*
 * Reply model adding short_url to the inherited StateMsg status fields.
 */
namespace Wechat.Model
{
    public class ShortUrlModel:StateMsg
    {
        public string short_url { get; set; }
    }
}
