/*
 * Holds a social user's identity, display name, image URL and network details. Each string field
 * is copied into a JSON dictionary and back under its own key, with a class-name tag. The Image
 * texture is never serialised, so it stays null after Deserialise until something assigns it.
 */
using System.Collections.Generic;
using UnityEngine;


namespace EvneDor.UserAccount.Common
{
    public class BasicSocialUserInformation : SelnoRelObject
    {


        public string Identifier;   //! This is the Cognito Long ID of the user.
        public string DisplayName;  //! Player account name.
        public string ImageUrl;     //! Player profile image, this is a valid no expiry URI, that can be fetched by an image library such as TextureIO.
        public string NetworkUserId;    //! The network-specific userId, i.e. Facebook UserID, Twitter UserID
        public string Network;      //! Network this user is a part of. This is their AUTH_PROVIDER.

        /// <summary>
        /// Runtime-only, so it is not part of the JSON form.
        /// </summary>
        public Texture2D Image;     //! Profile image.

        public BasicSocialUserInformation()
        {

        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);

            // Subclass fields are written after the base call, so this class name overwrites any
            // "$classname" the base set.
            json["$classname"] = "EvneDor.UserAccount.Common.BasicSocialUserInformation";
            json["Identifier"] = Identifier;
            json["DisplayName"] = DisplayName;
            json["ImageUrl"] = ImageUrl;
            json["NetworkUserId"] = NetworkUserId;
            json["Network"] = Network;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            Identifier = json.GetValueOrDefault<string>("Identifier");
            DisplayName = json.GetValueOrDefault<string>("DisplayName");
            ImageUrl = json.GetValueOrDefault<string>("ImageUrl");
            NetworkUserId = json.GetValueOrDefault<string>("NetworkUserId");
            Network = json.GetValueOrDefault<string>("Network");

            base.Deserialise(json);
        }
    }
}
