/*
 * Runs the title screen room. On start it loads or seeds a saved settings store and builds the
 * name inputs, server list area and host button. Each frame it refreshes the base room's lobby
 * server list every 30 frames and, 10 frames later, rebuilds the server rows. Edited names are
 * saved as soon as they change. Clicking host or a server row saves the host flag and join
 * address, then switches to the lobby room and deletes this one.
 */
using GDF;
using System;
using System.Collections.Generic;
using Urho;

namespace GDF_BeatYourBuddy
{
public class room_main : RoomTCP
    {
        /// <summary>
        /// Settings store saved to disk, holding playerName, hostName, host and joinIp.
        /// </summary>
        private DataBase dataBase;

        private TextInput2d playerName;
        private TextInput2d hostName;

        /// <summary>
        /// Servers whose UI rows currently exist, kept so the rows can be deleted before each
        /// rebuild and checked for clicks.
        /// </summary>
        private List<LobbyServer> displayedServers = new List<LobbyServer>();

        public room_main(string name) : base(name)
        {
        }

        protected override void Start()
        {
            Console.WriteLine("Beat Your Buddy");
            Console.WriteLine("Versie: 108");
            Console.Write( Methods.DefaultMacAddress() );

            Game.Title = "Beat Your Buddy";
            RemoveGrid();
            BackgroundColor = Color.FromHex( "709FFF" );

            // On first run the defaults are only set in memory and reach disk on the first Save
            // call.
            dataBase = new DataBase( "settings" );
            if( dataBase.ExistsOnHD() ) dataBase.Load();
            else
            {
                // first run

                dataBase.SetString( "playerName" , "Henk" );
                dataBase.SetString( "hostName" , "Henk spelletje" );
            }


            Text2dCreate( "info1" , "spelernaam:" , 16f , 0.7f , 20f , true );
            playerName = TextInput2dCreate( "nameInput" , 8f , 2f , 16f , 2f , Enums.Depth.HPDRTX );
            playerName.FillColor = Color.FromHex( "3075FF" );
            playerName.GetText2d().SetText( dataBase.GetString( "playerName" ) );


            Text2dCreate( "info2" , "spellen:" , 16f , 4.7f , 20f , true );

            Rectangle2d rect2 = Rectangle2dCreate( "rect2" , 5.5f , 6f , 21f , 7f , Enums.Depth.Background );
            rect2.FillColor = Color.FromHex( "3075FF" );


            Text2dCreate( "info3" , "spelnaam:" , 12f , 13.7f , 20f , true );
            hostName = TextInput2dCreate( "spelnaamInput" , 4f , 15f , 16f , 2f , Enums.Depth.HPDRTX );
            hostName.FillColor = Color.FromHex( "3075FF" );
            hostName.GetText2d().SetText( dataBase.GetString( "hostName" ) );


            Button2d host = Button2dCreate( "host" , "button.png" , 21 , 15f , 7f , 2f , Enums.Depth.HPDRTX );
            host.SetColor( Color.FromHex( "3075FF" ) );

            Text2dCreate( "hostText" , "host" , 24.5f , 15.55f , 20f , true );
        }

        protected override void Step()
        {
            if( GetKeyPress( Key.Esc ) ) Game.Exit();
            Cursor.Visible = true;


            if (FrameCount % 30 == 0) RefreshLobbyServers("asdf1234");
            // Offset by 10 frames from the refresh, so a refresh at frame 30 is followed by a
            // rebuild at frame 40.
            if( (FrameCount + 10) % 30 == 0 )
            {
                // Old rows are removed first; otherwise each rebuild would stack another set of UI
                // elements.
                foreach( LobbyServer displayedServer in displayedServers ) displayedServer.DeleteUI();
                displayedServers.Clear();

                int index = 0;
                LobbyServer dummyserver = new LobbyServer( "localhost", 1111, "localhost", 1, Enums.LobbyServerStatus.Online, 8 );

                // Copies the base list so that adding the localhost entry leaves the base list
                // unchanged.
                List<LobbyServer> lobbyServers = new List<LobbyServer>( base.LobbyServers );
                lobbyServers.Add(dummyserver);

                foreach ( LobbyServer lobby in lobbyServers )
                {
                    // Rows are spaced 1.3 units apart from 6.5, so index 2 sits at 9.1; offline
                    // servers are drawn in gray.
                    if( lobby.Status == Enums.LobbyServerStatus.Online ) lobby.CreateUI( 6f , 6.5f + index * 1.3f , Color.FromHex( "3075FF" ) , Color.White );
                    else lobby.CreateUI( 6f, 6.5f + index * 1.3f, Color.Gray, Color.Black );

                    displayedServers.Add( lobby );
                    index++;
                }
            }

            // Saves only when the shown text differs from the stored value, avoiding a file write
            // every frame.
            if (playerName.GetText2d().GetText() != dataBase.GetString("playerName"))
            {
                dataBase.SetString("playerName", playerName.GetInput());
                dataBase.Save();
            }
            if(hostName.GetText2d().GetText() != dataBase.GetString("hostName"))
            {
                dataBase.SetString("hostName", hostName.GetInput());
                dataBase.Save();
            }
            
            if (GetButton2d("host").IsClicked())
            {
                dataBase.SetBool("host", true);
                dataBase.Save();
                Game.GotoNewRoom("lobby", typeof(room_lobby));
                Game.RoomDelete(this);
            }
            
             foreach (LobbyServer serverdisplayed in displayedServers)
            {
                    // A clicked row selects joining mode and stores that server's address for the
                    // lobby room.
                    if (serverdisplayed.UIClicked)
                    {
                        dataBase.SetBool("host", false);
                        dataBase.SetString("joinIp", serverdisplayed.IpAddress);
                        dataBase.Save();
                        Game.GotoNewRoom("lobby", typeof(room_lobby));
                        Game.RoomDelete(this);
                    }
            }
        }
    }
}
