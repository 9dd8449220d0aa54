/*
 * Checks that backend JSON maps onto the reply and login beans through Newtonsoft.Json, and that
 * GameLine's IsConnected setter raises the matching event with the line.
 */
using System;
using GallaZa.Bean;
using Newtonsoft.Json;
using Xunit;

namespace GallaZa.Tests
{
    public class BeanTests
    {
        [Fact]
        public void LoginReplyIsReadAsTheLoginDialogAndMainWindowReadIt()
        {
            // Newtonsoft matches "code", "message" and "data" to the Pascal-case properties
            // without regard to case; the snake_case login fields match their names as written.
            var reply = JsonConvert.DeserializeObject<APIBaseModel<APILoginResponse>>(
                "{\"code\":0,\"message\":\"ok\",\"data\":{\"email\":\"a@b.example\",\"session_id\":\"s1\",\"name\":\"Ann\",\"expiration_time\":\"2027-01-31 12:00:00\",\"addition_ip\":\"10\"}}");

            Assert.True(reply.IsSuccessed());
            Assert.Equal("a@b.example", reply.Data.email);
            Assert.Equal("s1", reply.Data.session_id);
            Assert.Equal("Ann", reply.Data.name);
            Assert.Equal("10", reply.Data.addition_ip);
            // expiration_time stays plain text in the bean; it is parsed only here, with the
            // current culture.
            Assert.Equal(new DateTime(2027, 1, 31, 12, 0, 0), DateTime.Parse(reply.Data.expiration_time));
        }

        [Fact]
        public void ErrorReplyIsNotSuccessAndCarriesItsMessage()
        {
            var reply = JsonConvert.DeserializeObject<APIBaseModel<APILoginResponse>>(
                "{\"code\":1001,\"message\":\"密码错误\",\"data\":null}");

            // Any code other than 0 fails, such as 1001 here, and a null data gives a null Data.
            Assert.False(reply.IsSuccessed());
            Assert.Equal("密码错误", reply.Message);
            Assert.Null(reply.Data);
        }

        [Fact]
        public void IsConnectedRaisesOnConnectedAndOnDisConnectedWithTheLine()
        {
            var line = new GameLine { Id = "7", Name = "HK-1" };
            GameLine connected = null, disconnected = null;
            line.onConnected += l => connected = l;
            line.onDisConnected += l => disconnected = l;

            line.IsConnected = true;
            Assert.Same(line, connected);
            // Only the handler matching the new value fires.
            Assert.Null(disconnected);

            line.IsConnected = false;
            Assert.Same(line, disconnected);
            Assert.False(line.IsConnected);
        }
    }
}
