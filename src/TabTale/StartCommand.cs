/*
 * Command that logs its run, starts the game model passed to its constructor, and then initializes
 * social service events.
 */
namespace TabTale
{
	public class StartCommand : strange.extensions.command.impl.Command 
	{
		[Inject]
		public SocialServiceEvents socialServiceEvents { get; set; }
        [Inject]
        public IGeneralDialogService generalDialog { get; set; }
        private GameStateModel _gameStateModel;
        
		public StartCommand (GameStateModel gameStateModel)
		{
            _gameStateModel = gameStateModel;
		}
		
        public override void Execute()
		{
            CoreLogger.LogDebug("StartCommand", "Execute");
            _gameStateModel.StartGame();
			socialServiceEvents.Init();
		}
	}
}
