// Stand-in for Google Mobile Ads (GoogleMobileAds.Api.AdRequest and its Builder): an empty request.
namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        private AdRequest()
        {
        }

        public class Builder
        {
            public Builder()
            {
            }

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }
}
