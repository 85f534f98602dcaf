namespace SharpReader.UI {
}
