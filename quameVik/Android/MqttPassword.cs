/*
 * Holds an MQTT user name and password in settable properties and hands them to the MQTTnet client
 * through the credentials provider methods, which ignore the options passed in.
 */
using System.Text;
using MQTTnet;
using MQTTnet.Client;

namespace quameVik.Android
{
    public class MqttPassword : IMqttClientCredentialsProvider
    {
        private string userName;
        private string password;

        public string UserName
        {
            get => userName;
            set => userName = value;
        }

        public string Password
        {
            get => password;
            set => password = value;
        }

        public string GetUserName(MqttClientOptions clientOptions)
        {
            return this.userName;
        }

        public byte[] GetPassword(MqttClientOptions clientOptions)
        {
            // Encodes the password as UTF-8 bytes, so an empty password gives an empty array.
            return Encoding.UTF8.GetBytes(this.password);
        }

        public MqttPassword()
        {
            this.userName = string.Empty;
            this.password = string.Empty;
        }
    }
}
