namespace SelraRex.My {
    public partial class Application {
    }
}
